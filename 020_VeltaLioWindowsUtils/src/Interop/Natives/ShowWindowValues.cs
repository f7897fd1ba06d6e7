namespace VeltaLio.Windows.Utils.Interop.Natives
{
    /// <summary>
    /// The nCmdShow argument of ShowWindow.
    /// </summary>
    public enum ShowWindowValues
    {
        Hide = 0,
        Show = 5,
    }
}
