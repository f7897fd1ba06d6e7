using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using VeltaLio.Windows.Utils.Interop;

namespace VeltaLio.Windows.Utils.Helper
{
    /// <summary>
    /// A process held by its handle, to wait for it and read its exit code. Dispose closes the
    /// handle; the process keeps running.
    /// </summary>
    public partial class WinProcess : IDisposable
    {
        private IntPtr _processHandle;

        private WinProcess(IntPtr processHandle)
        {
            _processHandle = processHandle;
        }

        /// <summary>
        /// STILL_ACTIVE (259) while the process runs.
        /// </summary>
        public int ExitCode
        {
            get
            {
                if (!Kernel32.GetExitCodeProcess(_processHandle, out var exitCode))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                return (int)exitCode;
            }
        }

        /// <summary>
        /// Throws when the process cannot be opened, for example when it has already ended.
        /// </summary>
        public static WinProcess GetProcessById(uint processId)
        {
            var handle = Kernel32.OpenProcess(Kernel32.SYNCHRONIZE | Kernel32.PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return new WinProcess(handle);
        }

        /// <summary>
        /// True when the process ended within the time.
        /// </summary>
        public bool WaitForExit(int milliseconds) => Kernel32.WaitForSingleObject(_processHandle, (uint)milliseconds) == Kernel32.WAIT_OBJECT_0;

        public void Dispose()
        {
            if (_processHandle != IntPtr.Zero)
            {
                Kernel32.CloseHandle(_processHandle);
                _processHandle = IntPtr.Zero;
            }
        }
    }
}
