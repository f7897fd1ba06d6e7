using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// The kernel32 calls of the agent program (027): its console window and its place in the
    /// shutdown order.
    /// </summary>
    public static partial class Kernel32
    {
        /// <summary>
        /// The window of the console this process is attached to; IntPtr.Zero when it has none.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Level 0x100-0x3FF is the application range; lower levels are asked to close later.
        /// Flags 1 (SHUTDOWN_NORETRY) skips the retry dialog.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetProcessShutdownParameters(uint level, uint flags);
    }
}
