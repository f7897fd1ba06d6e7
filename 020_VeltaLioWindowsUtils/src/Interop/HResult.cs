namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// Status codes of the programs the agent starts.
    /// </summary>
    public static class HResult
    {
        /// <summary>
        /// The outcome of acquiring a push-notification handle through the MSIX launcher (013),
        /// which passes on the exit code of the notification service (019). Success is that
        /// service's own success code; the agent's own outcomes follow its codes (0x8401-0x8408).
        /// </summary>
        public enum PNotificationStatus
        {
            STATUS_SUCCESS = 0x8401,
            /// <summary>The launcher cannot be used here (Server Core) or is missing.</summary>
            STATUS_FAILURE = 0x8409,
            /// <summary>The launcher did not exit within the agent's wait.</summary>
            STATUS_TIMEOUT = 0x840A,
            /// <summary>No process ran, so there is no exit code.</summary>
            ERROR_NO_STATUS_CODE = 0x840B,
        }
    }
}
