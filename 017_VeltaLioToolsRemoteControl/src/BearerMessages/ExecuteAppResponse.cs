namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Represents the response codes for the ExecuteApp message.
    /// </summary>
    public enum ExecuteAppResponse : byte
    {
        /// <summary>
        /// Codes 1 to 4 are sent as one byte; zero is the default when nothing was reported.
        /// </summary>
        None = 0,

        Success = 1,

        PermissionDenied = 2,

        NotFound = 3,

        Failed = 4
    }
}
