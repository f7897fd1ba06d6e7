namespace VeltaLio.Windows.Utils.Interop.Natives
{
    /// <summary>
    /// The index argument of GetUserObjectInformation.
    /// </summary>
    public enum UserObjInfoValue
    {
        UOI_NAME = 2,
        UOI_IO = 6,
    }
}
