using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Application.Agent.Services
{
    internal static class MediaFoundationHelper
    {
        /// <summary>
        /// The mf dll
        /// </summary>
        private const string MediaFoundationDll = "Mfplat.dll";

        /// <summary>
        /// Passed as the version argument of MFStartup.
        /// </summary>
        private const int MF_VERSION = 0x00020070;

        private const int MFSTARTUP_FULL = 0;

        /// <param name="version"></param>
        /// <param name="dwFlags"></param>
        /// <returns></returns>
        [DllImport(MediaFoundationDll, EntryPoint = "MFStartup", CallingConvention = CallingConvention.StdCall)]
        private static extern int MFStartup(int version, int dwFlags);

        /// <returns></returns>
        [DllImport(MediaFoundationDll, EntryPoint = "MFShutdown", CallingConvention = CallingConvention.StdCall)]
        private static extern int MFShutdown();

        /// <summary>
        /// https://learn.microsoft.com/en-us/previous-versions/ms730232(v=vs.85)?redirectedfrom=MSDN
        /// https://learn.microsoft.com/en-us/windows/win32/api/mfapi/nf-mfapi-mfstartup
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        public static void InitializeMediaFoundation()
        {
            lock (lockObject)
            {
                // Startup runs once per process while isStarted is true. Repeated calls are
                // no-ops.
                if (!isStarted)
                {
                    int hr = MFStartup(MF_VERSION, MFSTARTUP_FULL);
                    if (hr == 0)
                    {
                        isStarted = true;
                    }
                    else
                    {
                        // A failed startup leaves isStarted false, so a later call retries.
                        throw new NotSupportedException("Media Foundation initialization failed. Error code: " + hr);
                    }
                }
            }
        }

        /// <summary>
        /// https://learn.microsoft.com/en-us/previous-versions/ms700133(v=vs.85)?redirectedfrom=MSDN
        /// https://learn.microsoft.com/en-us/windows/win32/api/mfapi/nf-mfapi-mfapi-mfshutdown?redirectedfrom=MSDN
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        public static void ShutdownMediaFoundation()
        {
            lock (lockObject)
            {
                // Shutdown runs only after a successful start. A failed shutdown keeps isStarted
                // true.
                if (isStarted)
                {
                    int hr = MFShutdown();
                    if (hr == 0)
                    {
                        isStarted = false;
                    }
                    else
                    {
                        throw new NotSupportedException("Media Foundation shutdown failed. Error code: " + hr);
                    }
                }
            }
        }

        private static bool isStarted = false;

        private static readonly object lockObject = new object();
    }
}
