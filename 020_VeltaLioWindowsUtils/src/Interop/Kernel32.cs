using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// kernel32.dll functions: package information, process waits and sessions.
    /// </summary>
    public static partial class Kernel32
    {
        public const uint SYNCHRONIZE = 0x00100000;
        public const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        public const uint WAIT_OBJECT_0 = 0;

        /// <summary>
        /// Returns a Win32 error code; 0 means success.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int OpenPackageInfoByFullName(string packageFullName, uint reserved, out IntPtr packageInfoReference);

        /// <summary>
        /// With a null or short buffer, sets bufferLength to the size needed and returns
        /// ERROR_INSUFFICIENT_BUFFER.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetPackageApplicationIds(IntPtr packageInfoReference, ref int bufferLength, byte[] buffer, out int count);

        [DllImport("kernel32.dll")]
        public static extern int ClosePackageInfo(IntPtr packageInfoReference);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr process, out uint exitCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll")]
        public static extern uint WTSGetActiveConsoleSessionId();
    }
}
