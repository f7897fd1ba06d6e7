/*
 * Sets up the agent process and hands it over to ProgramManager. It turns on per-monitor DPI
 * awareness, or system DPI awareness if that fails, and hooks process exit so the main dispatcher
 * is shut down. It shows or hides the console window based on the "debug" setting, then calls
 * ProgramManager.Instance.Run, which returns once the agent stops or exits early.
 */
using VeltaLio.Application.Agent;
using VeltaLio.Application.Agent.Services;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Configuration;
using VeltaLio.Configuration.SessionInfo;
using VeltaLio.Device;
using VeltaLio.Diagnostics;
using VeltaLio.Net.Pipes;
using VeltaLio.Serialization;
using VeltaLio.Tools.RemoteControl; 
using VeltaLio.Windows.Utils.Interop;
using VeltaLio.Windows.Utils.Interop.Natives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Configuration;
using System.Windows.Threading;
using VeltaLio.Windows.Agent.App;
using VeltaLio.Application.Communication;
using VeltaLio.Auth;
using VeltaLio.Net;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Windows.Net;

namespace VeltaLio.Windows.Agent.App
{
    /// <summary>
    /// Application entry class.
    /// </summary>
    internal class Program
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetProcessDPIAware();
        /// <summary>
        /// Windows defines the per-monitor v2 awareness context as the pseudo-handle -4, so scaling
        /// follows each monitor's DPI instead of one system-wide value.
        /// </summary>
        private static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = new IntPtr(-4);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetProcessDpiAwarenessContext(IntPtr value);

        /// <summary>
        /// Gets the application dispatcher.
        /// </summary>
        /// <value>
        /// The application dispatcher.
        /// </value>
        public static Dispatcher AppDispatcher { get; private set; }

        /// <summary>
        /// Returns false when Windows rejects the context, for example when the OS has no
        /// per-monitor v2 support or awareness was already fixed for the process.
        /// </summary>
        public static bool SetPerMonitorDpiAwareness()
        {
            return SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
        }

        public static void Main(string[] args)
        {
            bool isPerMonitorEnabled = SetPerMonitorDpiAwareness();
            if (!isPerMonitorEnabled)
            {
                Logger.LogError(nameof(Program), nameof(Main), "Error in SetPerMonitorDpiAwareness!");
                // Fallback to system-wide DPI awareness, so the UI is at least not bitmap-scaled
                // when per-monitor v2 is unavailable.
                SetProcessDPIAware();
            }
            // Registered first so that an exit by any path still tells the dispatcher to shut
            // down.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
            // Captured on the main thread; ProgramManager.Run runs on this same thread, so this is
            // the dispatcher its Dispatcher.Run pumps.
            AppDispatcher = Dispatcher.CurrentDispatcher;
            // Lets hide the console window
            var hwndConsole = IntPtr.Zero;
            try
            {
                hwndConsole = Kernel32.GetConsoleWindow();
                // The console is shown only when "debug" parses as true; a missing or unparsable
                // value hides it.
                if (bool.TryParse(ConfigurationManager.AppSettings["debug"], out bool debugMode) && debugMode)
                {
                    User32.ShowWindow(hwndConsole, ShowWindowValues.Show);
                }
                else
                {
                    User32.ShowWindow(hwndConsole, ShowWindowValues.Hide);
                }
                ProgramManager.Instance.Run(args);
            }
            finally
            {
                if (hwndConsole != IntPtr.Zero)
                {
                    Kernel32.CloseHandle(hwndConsole);
                }
            }
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Logger.LogVerbose(nameof(Program), nameof(CurrentDomain_ProcessExit), "Dispatcher InvokeShutdown");
            // Null-conditional because ProcessExit can fire before AppDispatcher has been
            // assigned.
            AppDispatcher?.InvokeShutdown();
        }
    }
}
