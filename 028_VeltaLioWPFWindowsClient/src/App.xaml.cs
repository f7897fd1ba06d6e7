/*
 * Keeps the WPF client to a single instance per mutex name. Main tries to take a named mutex; a
 * later launch that finds it already taken signals the running instance with a registered window
 * message and exits. The first instance sets up file logging, opens the mutex to everyone and runs
 * the app, and OnStartup records the first command-line argument as the host application.
 */
using System;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using VeltaLio.Diagnostics;
using VeltaLio.WPF.CustomControls.Utilities;

namespace VeltaLio.WPF.WindowsClient
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Message id passed to ShowFirstInstance when a second launch finds the mutex already
        /// owned.
        /// </summary>
        internal static readonly int AppWindowInstance = WinApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|{0}",
            typeof(App).GUID);

        private static readonly string AppName = "VeltaLio.WPF.WindowsClient";

        /// <summary>
        /// Stays "none" unless at least one command-line argument is given.
        /// </summary>
        public static string HostApp = "none";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logger.LogVerbose("App", "Main", $"Args Length: {e.Args.Length}");

            if (e.Args.Length > 0)
            {
                HostApp = e.Args[0];
                Logger.LogVerbose("App", "Main", "HostApp: " + HostApp);
            }
        }

        [STAThread]
        private static void Main()
        {
            var mutexName = $"[{AppName}]";

            var firstInstance = false;
            // With initiallyOwned true, firstInstance comes back false when the named mutex
            // already exists, so only the first launch goes on to run the app.
            using (var singleInstance = new Mutex(true, mutexName, out firstInstance))
            {
                if (!firstInstance)
                {
                    WinApi.ShowFirstInstance(AppWindowInstance);
                    return;
                }

                //setup logging
                if (!Enum.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get("loglevel"),
                    out LogLevel logLevel))
                    logLevel = Logger.IsDebug ? LogLevel.Verbose : LogLevel.Minimal;

                // logLevel is the loglevel app setting, or Verbose when Logger.IsDebug and Minimal
                // otherwise if that setting does not parse as a LogLevel.
                Logger.AddChannel(new TextFileLoggingChannel(
                    "aplog-ui", // prefix
                    Configuration.JsonPersistentDataContainerBase.GetAppLogsFolder(), // save to folder
                    logLevel));
                Logger.LogVerbose("App", "Main", "Entered Main...");

                // WorldSid is the Everyone group, so processes under other accounts can also open
                // this mutex.
                var allowEveryoneRule =
                    new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.FullControl, AccessControlType.Allow);
                var securitySettings = new MutexSecurity();
                securitySettings.AddAccessRule(allowEveryoneRule);
                singleInstance.SetAccessControl(securitySettings);

                Logger.LogVerbose("App", "Main",
                    $"{System.Reflection.Assembly.GetExecutingAssembly().ManifestModule?.Name} starting...");

                var app = new App();
                app.InitializeComponent();
                // Run returns once the main window closes, which lets the owned mutex be released
                // below.
                app.ShutdownMode = ShutdownMode.OnMainWindowClose;
                app.Run();
                singleInstance.ReleaseMutex();
            }

            Logger.LogVerbose("App", "Main", "Exiting Main...");
        }
    }
}
