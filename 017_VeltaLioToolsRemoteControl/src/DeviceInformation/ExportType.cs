namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Defines export type.
    /// </summary>
    public enum ExportType
    {
        /// <summary>
        /// Export type in text.
        /// </summary>
        TXT,

        /// <summary>
        /// Export type in excel.
        /// </summary>
        XLS
    }
}
