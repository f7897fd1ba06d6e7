namespace VeltaLio.Windows.Utils.Interop
{
    public static partial class WtsApi32
    {
        private const uint NoSessionAttached = 0xFFFFFFFF;

        /// <summary>
        /// The session attached to the physical console, where the user works. 0 (the services
        /// session) when no session is attached, as during a session switch.
        /// </summary>
        public static uint GetActiveSession()
        {
            var sessionId = Kernel32.WTSGetActiveConsoleSessionId();
            return sessionId == NoSessionAttached ? 0 : sessionId;
        }
    }
}
