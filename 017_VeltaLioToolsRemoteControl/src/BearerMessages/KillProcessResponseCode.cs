namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Kill process response code
    /// </summary>
    public enum KillProcessResponseCode : byte
    {
        /// <summary>
        /// Byte codes; zero means no result was reported.
        /// </summary>
        None = 0,

        Success = 1,

        PermissionDenied = 2,

        Failed = 3
    }
}
