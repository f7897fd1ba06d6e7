/*
 * Runs the agent's lifetime on the main thread. Run sets up logging and handles the command-line
 * switches. It then takes a machine-wide named mutex, so a second instance only notifies the
 * running agent and exits. The first instance creates a named manual-reset shutdown event whose
 * signal stops the dispatcher, starts the agent through LaunchApp, and pumps Dispatcher.Run until
 * shutdown. LaunchApp either asks a service to start the UI through a named event or runs
 * AgentStartup, which starts the IPC servers, tools, optional registration sync, the cursor hook
 * and the CTRL-ALT-DEL handler, then the one-time connect.
 */
using Newtonsoft.Json;
using VeltaLio.Application.Agent;
using VeltaLio.Application.Agent.Services;
using VeltaLio.Application.Agent.Services.RemoteControl;
using VeltaLio.Application.Communication;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Auth;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Configuration;
using VeltaLio.Device;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using ActionStatus = VeltaLio.Net.Pipes.ActionStatus;
using VeltaLio.Serialization;
using VeltaLio.Tools;
using VeltaLio.Windows.Net;
using VeltaLio.Windows.Utils.Interop;
using VeltaLio.Tools.RemoteControl;
using VeltaLio.Windows.Utils.Interop.Natives;
using VeltaLio.Windows.Utils.Monitor;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;

namespace VeltaLio.Windows.Agent.App
{
    public class ProgramManager
    {
        #region Private data member
        /// <summary>
        /// The Global\ prefix puts the event in the global kernel namespace, so processes in any
        /// session open the same object, and any process that sets it stops this agent.
        /// </summary>
        private const string shutdownEventName = @"Global\ShutdownEventForMyProcess";
        /// <summary>
        /// Guards ShowOrHideUI so the startup connect runs on the first call only.
        /// </summary>
        private bool runOnce = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static ProgramManager Instance { get; private set; }

        /// <summary>
        /// Device Helper for the device service functionality
        /// </summary>
        public IInteropService Interop { get; set; }

        #endregion Public Properties

        #region Methods

        private ProgramManager()
        {
            // Resolved once when the singleton is built; Run uses it for the GPU preference switch
            // and to stop the desktop handler on exit.
            Interop = InteropServiceFactory.Service;
        }
        static ProgramManager()
        {
            Instance = new ProgramManager();
        }
        /// <summary>
        /// Entry point for our application
        /// </summary>
        /// <param name="args">command line arguments: -setGpuPreference or -restoreDesktopSettings. The log level is read from the "loglevel" application setting.</param>
        public void Run(string[] args)
        {
            LogLevel logLevel;
            string configLogLevelValue = ConfigurationManager.AppSettings.Get("loglevel");
            // A missing or unknown "loglevel" falls back to Debug when Logger.IsDebug is true and
            // to Warning otherwise; this TryParse overload is case-sensitive and also accepts
            // numeric strings.
            if (!Enum.TryParse(configLogLevelValue, out logLevel))
            {
                logLevel = Logger.IsDebug ? LogLevel.Debug : LogLevel.Warning;
            }

            // *Logging* Create a text file channel.
            Logger.AddChannel(new TextFileLoggingChannel("aplog", JsonPersistentDataContainerBase.GetAppLogsFolder(), logLevel));
            // Audit records go to the audit logger's default channel, in the audit folder set just above.
            ClientPolicyInformation.AuditLogFileName = VeltaLio.Diagnostics.Audit.EventLogger.DefaultChannelName;
            // The same level is handed to LogHelper before Init; AgentStartup calls Init a second
            // time later to log Windows services info.
            VeltaLio.Application.Agent.LogHelper.Instance.DefaultLogLevel = logLevel;
            VeltaLio.Application.Agent.LogHelper.Instance.Init();
            // Get version of Assist playfield.
            var assistPlayfieldVersion = typeof(ProgramManager).Assembly.GetName().Version?.ToString() ?? "Unknown";
            // Logged at Warning so the version still appears under the default Warning level.
            Logger.LogWarning(nameof(ProgramManager), nameof(Run), $"Agent version: {assistPlayfieldVersion}");

            Logger.LogVerbose(nameof(ProgramManager), nameof(Run), $"Agent starting...");

            // Switches are checked in order and without regard to case. -setGpuPreference
            // continues to a normal start. -restoreDesktopSettings returns before the mutex check,
            // so it works even while another agent is running.
            foreach (string arg in args)
            {
                Logger.LogInformation(nameof(ProgramManager), nameof(Run), $"arg: {arg}");

                if (arg.Equals("-setGpuPreference", StringComparison.OrdinalIgnoreCase))
                {
                    Interop.EnsureGpuPreference();
                    Logger.LogInformation(nameof(Run), nameof(Run), $"setGpuPreference argument provided. EnsureGpuPreference done!");
                    continue;
                }
                else if (arg.Equals("-restoreDesktopSettings", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationManager.RestoreDesktopSettings();
                    Logger.LogInformation(nameof(ProgramManager), nameof(Run), $"Restore called from command line argument");
                    return;
                }
            }

            // The doubled braces are literal, so the name becomes
            // Global\{WorkspaceONE.Assist.Agent}, one name shared across all sessions.
            string mutexId = string.Format("Global\\{{{0}}}", "WorkspaceONE.Assist.Agent");

            // With initiallyOwned true, the first creator owns the mutex and gets createdNew true;
            // any later process opens the existing one with createdNew false.
            using var mutex = new Mutex(true, mutexId, out var createdNew);

            // Grants full control to the World SID so agents running under different accounts can
            // all open this mutex; it is applied only on Windows.
            var allowEveryoneRule =
                        new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                            MutexRights.FullControl, AccessControlType.Allow);
            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                mutex.SetAccessControl(securitySettings);
            }
            // A second instance does not start; it messages the running agent over IPC and
            // returns, disposing its mutex handle.
            if (!createdNew)
            {
                Logger.LogVerbose(nameof(ProgramManager), nameof(Run), "SendNotificationToExistingAgent: Notifying existing client to launch UI");
                IPC_Agent_Self.Start();
                Logger.LogVerbose(nameof(ProgramManager), nameof(Run), "SendNotificationToExistingAgent: Sent message to existing Agent");
                return;
            }

            // The same World full-control rule is put on the shutdown event so any account can
            // open and signal it.
            var eventWaitHandleSecurity = new EventWaitHandleSecurity();
            var eventWaitHandleAccessRule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow);
            eventWaitHandleSecurity.AddAccessRule(eventWaitHandleAccessRule);

            using EventWaitHandle shutdown = new EventWaitHandle(false, EventResetMode.ManualReset, shutdownEventName);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                shutdown.SetAccessControl(eventWaitHandleSecurity);
            }
            var mainDispatcher = Dispatcher.CurrentDispatcher;
            // Waits on a thread-pool thread with an infinite timeout (-1) and executeOnlyOnce
            // true, so the callback fires at most once. Because it runs off the main thread, it
            // posts the shutdown through BeginInvokeShutdown rather than touching the dispatcher
            // directly.
            ThreadPool.RegisterWaitForSingleObject(shutdown, (state, timedOut) =>
            {
                if (!timedOut)
                {
                    Logger.LogVerbose(nameof(ProgramManager), nameof(Run), "Shutdown signal received.");
                    mainDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                }
            }, null, -1, true);

            try
            {
                Logger.LogVerbose(nameof(ProgramManager), nameof(Run), $"LaunchApp started...");
                LaunchApp();
                Logger.LogVerbose(nameof(ProgramManager), nameof(Run), $"LaunchApp done.");

                // Blocks, pumping the main thread's message loop, until the shutdown event, the
                // ProcessExit handler or other code shuts the dispatcher down.
                Dispatcher.Run();
                Logger.LogVerbose(nameof(ProgramManager), nameof(Run), $"Dispatcher Run done.");
            }
            finally
            {
                Logger.LogVerbose(nameof(ProgramManager), nameof(Run), $"Windows_CursorHook started ...");
                // The finally block runs even if LaunchApp or the loop throws; the cursor hook is
                // stopped before the desktop handler.
                Windows_CursorHook.Instance.Stop();
                Interop.StopDesktopHandler();
                Logger.LogVerbose(nameof(ProgramManager), nameof(Run), $"Windows_CursorHook done.");
            }

            Logger.LogVerbose(nameof(ProgramManager), nameof(Run), $"Agent stopped.");
        }

        /// <summary>
        /// Start the UI by querying Service
        /// </summary>
        private void LaunchApp()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                Logger.LogVerbose(nameof(ProgramManager), nameof(LaunchApp), $"Agent is running as IsSystem ( {identity.IsSystem} ) ");
                // A non-SYSTEM agent sets the service's named event and returns without running
                // AgentStartup. If the event cannot be opened, it falls through and starts
                // in-process, as a SYSTEM agent always does.
                if (!identity.IsSystem)
                {
                    // LBDS-21311 - As session 0 does not have classified windows session we cannot launch UI
                    // Setting an event which is waited by WorkspaceONE.Assist.Device.WindowsService 
                    // This will trigger starting UI in all user sessions excluding session 0
                    if (EventWaitHandle.TryOpenExisting(@"Global\CaptureServiceNamedEvent", out var eventHandle))
                    {
                        if (eventHandle != null)
                        {
                            Logger.LogVerbose(nameof(ProgramManager), nameof(LaunchApp), "LaunchApp: Setting the EventWaitHandle");
                            eventHandle.Set();
                            // Disposing closes only this process's handle; the event object stays
                            // for the service that owns it.
                            eventHandle.Dispose();
                            return;
                        }
                    }

                    Logger.LogWarning(nameof(ProgramManager), nameof(LaunchApp), "LaunchApp: Unable to reach service named event");
                }
            }

            AgentStartup();
        }

        /// <summary>
        /// Method to receive SAS event - CTRL-ALT-DEL
        /// </summary>
        /// <param name="sender">Who is sending the event</param>
        /// <param name="eArgs">Arguments</param>
        private void OnSasEvent(object sender, EventArgs eArgs)
        {
            Logger.Log("OnSasEvent: Got sas event");
            // Forwards CTRL-ALT-DEL to clients of the service IPC server as a "saskeys" message
            // with status -1.
            JMessage retMsg = new JMessage { Action = "saskeys" };
            retMsg.SetData(new ActionStatus() { Status = -1 });
            Logger.Log("OnSasEvent: SendIPCMessageToClients");
            IPC_Service.Send(retMsg);
        }

        /// <summary>
        /// Agent Startup activities
        /// 1. Attach to RC session
        /// 2. Check for any windows messages
        /// </summary>
        private void AgentStartup()
        {
            try
            {
                // The first argument sets this process's shutdown order relative to other
                // processes; the logged intent is to show the end-task screen during reboot.
                Kernel32.SetProcessShutdownParameters(0x10, 1);
                Logger.LogVerbose(nameof(ProgramManager), nameof(AgentStartup), $"SetProcessShutdownParameters as 0x10 to display endtask screen during reboot");

                // Launch IPC Servers, Note closing Agent won't work beyond this point
                LaunchServiceIPC();
                // The service IPC server starts on a thread-pool task, while the presentation
                // server starts on this thread before registration continues.
                LaunchPresentationIPC();

                //Register the new request
                Proxy.Register();
                // Tools are registered after the IPC servers and proxy registration; registration
                // sync starts only when "registrationSyncEnabled" parses as true.
                ApplicationManager.Instance.DeviceController.RegisterTools();
                if (bool.TryParse(ConfigurationManager.AppSettings["registrationSyncEnabled"], out bool registrationSyncEnabled) && registrationSyncEnabled)
                {
                    ApplicationManager.Instance.RegistrationSyncService.Start();
                }

                // Log Window Services info 
                VeltaLio.Application.Agent.LogHelper.Instance.Init();

                // Started here and stopped in the finally block of Run.
                Windows_CursorHook.Instance.Start();

                Logger.LogVerbose(nameof(ProgramManager), nameof(AgentStartup), $"Register for sas event");
                VeltaLio.Application.Agent.Services.RemoteControl.WindowsInput.SasEvent += OnSasEvent;
                // The returned task is not awaited, so AgentStartup can finish while the connect
                // is still running; RunOnce logs its own exceptions.
                ShowOrHideUI();
            }
            catch (Exception exception)
            {
                // Any startup failure is logged as critical and swallowed, so Run still enters the
                // dispatcher loop.
                Logger.LogCritical(nameof(ProgramManager), nameof(AgentStartup), $"{exception}");
            }
        }

        private void LaunchServiceIPC()
        {
            //Launch IPC Server
            try
            {
                // The catch only covers scheduling the task; exceptions thrown by
                // IPC_Service.Start stay on the returned task, which is not observed here.
                Task.Run(() =>
                {
                    Logger.LogInformation(nameof(ProgramManager), nameof(LaunchServiceIPC), "Agent_Service_IPC_Server starting...");
                    IPC_Service.Start();
                });
            }
            catch (OperationCanceledException oe)
            {
                Logger.LogCritical(nameof(ProgramManager), nameof(LaunchServiceIPC), oe);
            }
        }

        /// <summary>
        /// Launches the IPC Server for processing IPCMessages from UI and Service Processes
        /// </summary>
        private void LaunchPresentationIPC()
        {
            IPC_Presentation.Start();
        }

        /// <summary>
        /// Runs the one-time connect on the first call
        /// </summary>
        public async Task ShowOrHideUI()
        {

            // Only the first call connects; runOnce changes after RunOnce completes, and later
            // calls, such as those from ApplicationManager.ShowUI, do nothing.
            if (runOnce)
            {
                Logger.LogInformation(nameof(ProgramManager), nameof(ShowOrHideUI), $"runOnce Connect");
                await ApplicationManager.Instance.RunOnce();
                runOnce = false;
            }
        }

        #endregion Methods
    }
}
