namespace VeltaLio.Device.Localization
{
    /// <summary>
    /// Codes of the string lists in a user interface policy, written in hexadecimal there.
    /// </summary>
    public enum AString
    {
        Customize = 0x1,
        CoBrowse = 0x2,
        IMChat = 0x3,
        NativeChat = 0x4,
        QA = 0x5,
        Support = 0x6,
        Talk = 0x7,
        Text = 0x8
    }
}
