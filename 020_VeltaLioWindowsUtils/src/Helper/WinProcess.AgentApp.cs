using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using VeltaLio.Windows.Utils.Interop;
using VeltaLio.Windows.Utils.Interop.Natives;

namespace VeltaLio.Windows.Utils.Helper
{
    public partial class WinProcess
    {
        private readonly ProcessStartInfo _startInfo;

        /// <summary>
        /// A process to start with StartProcessAsCurrentUser: FileName, Arguments,
        /// WorkingDirectory, CreateNoWindow and WindowStyle are used.
        /// </summary>
        public WinProcess(ProcessStartInfo startInfo)
        {
            _startInfo = startInfo;
        }

        /// <summary>
        /// Starts the program in the session of the user logged on to the console, on that user's
        /// desktop and with that user's token, as a service (SYSTEM) does for a user. Throws when
        /// no user is logged on or the process cannot be started.
        /// </summary>
        public void StartProcessAsCurrentUser()
        {
            if (!WtsApi32.WTSQueryUserToken(Kernel32.WTSGetActiveConsoleSessionId(), out var userToken))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            var primaryToken = IntPtr.Zero;
            try
            {
                if (!Advapi32.DuplicateTokenEx(userToken, Advapi32.MAXIMUM_ALLOWED, IntPtr.Zero, Advapi32.SecurityImpersonation, Advapi32.TokenPrimary, out primaryToken))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                var startupInfo = new Advapi32.STARTUPINFO
                {
                    cb = Marshal.SizeOf(typeof(Advapi32.STARTUPINFO)),
                    lpDesktop = @"winsta0\default",
                    dwFlags = Advapi32.STARTF_USESHOWWINDOW,
                    wShowWindow = (short)(_startInfo.WindowStyle == ProcessWindowStyle.Hidden ? ShowWindowValues.Hide : ShowWindowValues.Show),
                };
                var commandLine = $"\"{_startInfo.FileName}\" {_startInfo.Arguments}".TrimEnd();
                var flags = _startInfo.CreateNoWindow ? Advapi32.CREATE_NO_WINDOW : 0;
                var workingDirectory = string.IsNullOrEmpty(_startInfo.WorkingDirectory) ? null : _startInfo.WorkingDirectory;
                if (!Advapi32.CreateProcessAsUser(primaryToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, flags, IntPtr.Zero, workingDirectory, ref startupInfo, out var processInformation))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                if (processInformation.hThread != IntPtr.Zero)
                {
                    Kernel32.CloseHandle(processInformation.hThread);
                }

                _processHandle = processInformation.hProcess;
            }
            finally
            {
                if (primaryToken != IntPtr.Zero)
                {
                    Kernel32.CloseHandle(primaryToken);
                }

                Kernel32.CloseHandle(userToken);
            }
        }
    }
}
