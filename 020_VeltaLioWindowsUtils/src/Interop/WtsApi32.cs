using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// wtsapi32.dll functions: terminal sessions.
    /// </summary>
    public static partial class WtsApi32
    {
        /// <summary>
        /// The token of the user logged on to the session; the caller closes it. Only SYSTEM may ask.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);
    }
}
