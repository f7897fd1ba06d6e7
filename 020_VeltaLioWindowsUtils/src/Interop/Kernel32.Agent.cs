using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// The kernel32 calls of the agent services (power and error text).
    /// </summary>
    public static partial class Kernel32
    {
        [Flags]
        public enum ExecutionStates : uint
        {
            ES_SYSTEM_REQUIRED = 0x00000001,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_CONTINUOUS = 0x80000000,
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern ExecutionStates SetThreadExecutionState(ExecutionStates esFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint FormatMessage(uint dwFlags, uint lpSource, uint dwMessageId, uint dwLanguageId, out string lpBuffer, uint nSize, uint arguments);
    }
}
