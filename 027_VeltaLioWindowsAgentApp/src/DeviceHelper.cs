/*
 * Bridges the device controller's events to the Windows desktop. It tracks session switches and
 * display changes, launches the client UI executable into the user's session, and relays
 * eligibility prompts, audit records, whiteboard commands, log status and clipboard data to the
 * presentation client over IPC_Presentation. A logon or unlock may both show the UI and start
 * push-notification handle acquisition. That acquisition runs a launcher executable as the current
 * user, reads a per-user info file from a shared folder and passes its contents to
 * UpdatePushNotificationHandleAsync. Instances come only from CreateDeviceHelper, and the base
 * constructor calls Init before this class subscribes to system events. Several steps wait up to
 * 30, 40 or 65 seconds.
 */
using VeltaLio.Application.Agent;
using VeltaLio.Application.Agent.Services.RemoteControl;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Application.Communication;
using VeltaLio.Auth;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Device.Tools;
using VeltaLio.Device;
using VeltaLio.Diagnostics.Audit;
using VeltaLio.Diagnostics;
using VeltaLio.Net.Pipes;
using ActionStatus = VeltaLio.Net.Pipes.ActionStatus;
using VeltaLio.Net;
using VeltaLio.Windows.Net.Pipes;
using VeltaLio.Windows.Utils.Helper;
using VeltaLio.Windows.Utils.Interop;
using VeltaLio.Windows.Utils;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.Pipes;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Principal;
using System.Security.Claims;
using System.Threading.Tasks;

namespace VeltaLio.Windows.Agent.App
{
    public class DeviceHelper : DeviceController
    {
        /// <summary>
        /// Holds the retry loop started by AcquirePushNotificationHandleAsync while it runs.
        /// Non-null means an acquisition is in progress, so a second caller returns false instead
        /// of starting another; it is reset to null after the awaited loop finishes.
        /// </summary>
        Task<bool> _pnhTask;

        /// <summary>
        /// Last reason received from SystemEvents.SessionSwitch, read only for logging in
        /// ShowInteractiveUI; it reads SessionLogon until the first event arrives.
        /// </summary>
        SessionSwitchReason SessionSwitch => sessionSwitch;
        SessionSwitchReason sessionSwitch = SessionSwitchReason.SessionLogon;

        /// <summary>
        /// Upper bound on attempts in the acquisition loop: with 3, a run makes at most three
        /// launcher attempts, each failure followed by a 30 s delay, so a run where every attempt
        /// fails takes at least 90 s plus launcher time.
        /// </summary>
        readonly uint pushNotificationRetry = 3;
        /// <summary>
        /// Shared folder under CommonApplicationData that ReadPushNotificationInfo scans for a file
        /// whose name contains the logged-on user's SID.
        /// </summary>
        readonly string _notificationDir = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}{Path.DirectorySeparatorChar}Assist-NS";
        /// <summary>
        /// Looked up in the agent's base directory by LaunchModernAppViaLauncher; if the file is
        /// absent, that method returns STATUS_FAILURE.
        /// </summary>
        readonly string _msixLauncherExecutableName = "VeltaLio.MSIX.Launcher.exe";
        /// <summary>
        /// Private so that callers go through CreateDeviceHelper; the base constructor runs Init.
        /// </summary>
        private DeviceHelper(IEnrollmentInfo enrollmentInfo, IEnroller enroller, IAnchorClient anchorClient)
            : base(enrollmentInfo, enroller, anchorClient)
        {
            // Subscribed only after Init has run in the base constructor, so no session or display
            // event reaches this instance during initialization.
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            // Records once, at construction, whether the agent process runs as the SYSTEM account,
            // and keeps the flag in the DesktopHelper singleton; the identity is disposed right
            // after reading it.
            using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
            {
                DesktopHelper.Instance.IsRunningAsSystem = currentIdentity.IsSystem;
            }
        }

        /// <summary>
        /// Removal works with fresh delegate instances because delegates with the same target and
        /// method compare equal.
        /// </summary>
        ~DeviceHelper()
        {
            SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// The only way to build an instance, since the constructor is private.
        /// </summary>
        public static DeviceHelper CreateDeviceHelper(IEnrollmentInfo enrollmentInfo, IEnroller enroller, IAnchorClient anchorClient)
        {
            return new DeviceHelper(enrollmentInfo, enroller, anchorClient);
        }

        /// <summary>
        /// Runs from the base constructor, before this class's constructor body; C# field
        /// initializers such as _notificationDir are already set by then, but the SystemEvents
        /// handlers are not yet attached.
        /// </summary>
        protected override void Init(IEnrollmentInfo enrollmentInfo, IEnroller enroller, IAnchorClient anchorClient)
        {
            Logger.LogVerbose(nameof(DeviceHelper), nameof(Init), "Initializing DeviceHelper");
            base.Init(enrollmentInfo, enroller, anchorClient);
        }

        /// <summary>
        /// async void, so exceptions, including those from the awaited acquisition, must be caught
        /// here because the event source cannot observe them.
        /// </summary>
        async void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            try
            {

                // The reason is pushed to DesktopHelper and stored before the switch, so every
                // reason, not only logon and unlock, updates both.
                DesktopHelper.Instance.UpdateSessionSwitch((int)e.Reason);
                sessionSwitch = e.Reason;
                Logger.LogVerbose(nameof(DeviceHelper), nameof(SystemEvents_SessionSwitch), "OnSessionSwitch Reason : " + Enum.GetName(typeof(SessionSwitchReason), e.Reason));

                switch (e.Reason)
                {
                    case SessionSwitchReason.SessionLogon:
                    case SessionSwitchReason.SessionUnlock:

                        // Example: LastNotification 5 with IsInSession false both shows the UI and
                        // starts acquisition below; LastNotification 2 with IsInSession true shows
                        // the UI but skips acquisition.
                        if ((LastNotification >= 3 && LastNotification <= 7) || IsInSession)
                        {
                            Logger.LogInformation(nameof(DeviceHelper), nameof(SystemEvents_SessionSwitch), $"LastNotification: {LastNotification}; IsInSession: {IsInSession}; Show Client UI");
                            ShowInteractiveUI();
                        }

                        if (!IsInSession)   // User logged in / Unlocked. AcquirePNH.
                        {
                            Logger.LogInformation(nameof(DeviceHelper), nameof(SystemEvents_SessionSwitch), "Let's AcquirePNH");
                            // This await can last several minutes when the launcher keeps failing
                            // (up to three 65 s launcher waits plus three 30 s delays). A second
                            // logon during that time gets false at once because _pnhTask is set.
                            var acquirePNHSuccess = await AcquirePushNotificationHandleAsync();

                            if (!acquirePNHSuccess)
                            {
                                Logger.LogInformation(nameof(DeviceHelper), nameof(SystemEvents_SessionSwitch), $"AcquirePushNotificationHandleAsync failed!");
                            }
                        }

                        break;
                }
            }
            catch (Exception exc)
            {
                Logger.LogError(nameof(DeviceHelper), nameof(SystemEvents_SessionSwitch), exc.Message);
            }
        }

        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            DesktopHelper.Instance.UpdateDisplaySettingsChanged();
        }

        protected override ModalDialogResponse OnEligibilityPrompt(object sender, ushort moduleId)
        {
            // Starts the client UI with argument "agent" first, so that a presentation client can
            // connect within the wait below. If the launch is refused (no active session,
            // duplicate, missing or unverified executable), the wait simply runs out.
            ShowInteractiveUI("agent");
            Logger.LogInformation(nameof(DeviceHelper), nameof(OnEligibilityPrompt), $"ModuleId : {moduleId}");
            var eligibilityResp = ModalDialogResponse.Canceled;

            JMessage jMessage = null;
            jMessage = new JMessage() { Action = "view.ui.eligibility" };

            // Blocks the calling thread for up to 30 s until the client connects, then up to 40 s
            // for the reply. If nothing answers, the result stays Canceled.
            if (IPC_Presentation.IsPresentationIpcConnectedAsync(30000).GetAwaiter().GetResult())
            {
                // The task is waited on synchronously through Result. A null task from
                // SendWaitAsync makes response null, and the result stays Canceled.
                var response = IPC_Presentation.SendWaitAsync(jMessage, 40000)?.Result;
                if (response != null)
                {
                    var status = response.GetData<ActionStatus>();
                    // Status 0 maps to Approved, 1 to Denied and any other value to Canceled; for
                    // example, a reply with Status 2 reports Canceled.
                    eligibilityResp = status.Status == 0 ? ModalDialogResponse.Approved :
                                          (status.Status == 1 ? ModalDialogResponse.Denied : ModalDialogResponse.Canceled);
                }
            }

            Logger.LogVerbose(nameof(DeviceHelper), nameof(OnEligibilityPrompt), $"Returning with ModalDialogResponse : {eligibilityResp}");

            return eligibilityResp;
        }

        /// <summary>
        /// async void: the caller goes on as soon as the first await yields and never sees whether
        /// the send to the presentation client finished.
        /// </summary>
        protected override async void OnAuditLogRecordEventForUI(EventRecord eventmessage)
        {
            Logger.LogVerbose(nameof(DeviceHelper), nameof(OnAuditLogRecordEventForUI), "OnAuditLogRecordEvent: eventRecord = " + eventmessage.ToString());

            var jMessage = new JMessage() { Action = "view.ui.updateauditeventrecord" };
            jMessage.SetData(eventmessage);
            await IPC_Presentation.SendAsync(jMessage);
        }

        /// <summary>
        /// Same fire-and-forget relay as the audit record, with the whiteboard payload sent under
        /// "rc.whiteboard".
        /// </summary>
        protected override async void OnWhiteBoardEvent(WhiteboardInfo whiteboardInfo)
        {
            Logger.LogVerbose(nameof(DeviceHelper), nameof(OnWhiteBoardEvent), $"OnWhiteBoardEvent: whiteboardInfo.command = " + whiteboardInfo.command.ToString());

            var jMessage = new JMessage() { Action = "rc.whiteboard" };
            jMessage.SetData(whiteboardInfo);
            await IPC_Presentation.SendAsync(jMessage);
        }

        /// <summary>
        /// Log status goes to two peers: first awaited to the presentation client as
        /// "view.getlogstatus", then synchronously to the service channel as "getlogstatus". The
        /// service copy leaves only after the presentation send completes.
        /// </summary>
        protected override async void OnLogHelperUpdateLogStatus(bool isDebugEnabled, string logEnableTime)
        {
            Logger.LogVerbose(nameof(DeviceHelper), nameof(OnLogHelperUpdateLogStatus), $"OnLogHelperUpdateLogStatus : Status {isDebugEnabled}");

            var jMessage = new JMessage() { Action = "view.getlogstatus" };
            jMessage.SetData(new LogStatus { IsDebugEnabled = isDebugEnabled, DebugLogEnabledTime = logEnableTime });
            await IPC_Presentation.SendAsync(jMessage);

            JMessage logMessage = new JMessage() { Action = "getlogstatus" };
            logMessage.SetData(new LogStatus { IsDebugEnabled = isDebugEnabled, DebugLogEnabledTime = logEnableTime });
            IPC_Service.Send(logMessage);
        }

        /// <summary>
        /// Launch checks run in order: active session, duplicate client on Server Core, executable
        /// present, debug launch, then signed launch. Any check that stops the launch returns
        /// without throwing, and exceptions are logged rather than rethrown.
        /// </summary>
        public override void ShowInteractiveUI(string args = null)
        {
            try
            {
                Logger.LogInformation(nameof(DeviceHelper), nameof(ShowInteractiveUI), $"SessionSwitch - {SessionSwitch}; DesktopName - {DesktopHelper.Instance.DesktopName}");

                if (!IsActiveSession())
                {
                    return;
                }

                if (IsDuplicateLaunch())
                {
                    return;
                }

                var productExe = "VeltaLio.WPF.WindowsClient";
                // Launch client ui in current user's context
                var curExePath = AppDomain.CurrentDomain.BaseDirectory;
                // The existence check uses the full path, while the start info below gets only the
                // file name, with the base directory supplied through WorkingDirectory.
                var filePath = Path.Combine(curExePath, productExe + ".exe");

                if (!File.Exists(filePath))
                {
                    Logger.LogError(nameof(DeviceHelper), nameof(ShowInteractiveUI), $"Client executable missing. Name : {productExe}");
                    return;
                }

                var processInfo = new ProcessStartInfo($"{productExe}.exe");

                if (!string.IsNullOrEmpty(args))
                {
                    processInfo.Arguments = args;
                }
                processInfo.WorkingDirectory = curExePath;

                // When the debug path claims the request, even if it launched nothing, the signed
                // launch in the user's context is skipped.
                if (LaunchPresentationDebug(processInfo, productExe))
                {
                    return;
                }

                LaunchSignedPresentationClient(processInfo, filePath, curExePath);
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(DeviceHelper), nameof(ShowInteractiveUI), "Exception: " + e.Message);
            }
        }

        /// <summary>
        /// A value of 0 from WtsApi32.GetActiveSession blocks every launch; any other value allows
        /// it.
        /// </summary>
        private static bool IsActiveSession()
        {
            var curSession = WtsApi32.GetActiveSession();
            if (curSession != 0)
            {
                return true;
            }
            Logger.LogWarning(nameof(DeviceHelper), nameof(IsActiveSession), $"Cannot launch when ActiveSession is {curSession}");
            return false;
        }

        /// <summary>
        /// Applies only on Server Core installations; elsewhere a launch is never treated as a
        /// duplicate. A zero-timeout probe checks whether a presentation client is already
        /// connected, and a faulted probe counts as not connected, so the launch goes ahead.
        /// </summary>
        private static bool IsDuplicateLaunch()
        {
            if (!DeviceMode.Instance.IsServerCoreInstallation())
            {
                return false;
            }

            try
            {
                if (!IPC_Presentation.IsPresentationIpcConnectedAsync(0).GetAwaiter().GetResult())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(nameof(DeviceHelper), nameof(IsDuplicateLaunch),
                    "IPC probe faulted; assuming not connected. " + ex.Message);
                return false;
            }

            Logger.LogInformation(nameof(DeviceHelper), nameof(IsDuplicateLaunch),
                "Presentation client already connected; skipping duplicate launch.");
            return true;
        }

        /// <summary>
        /// Returns true whenever the "debug" app setting parses as true, which stops the signed
        /// launch. The client starts in the agent's own session only when the desktop name is empty
        /// or contains "default" in any letter case. Example: debug=True with desktop "Winlogon"
        /// launches nothing yet returns true; a missing setting returns false.
        /// </summary>
        private static bool LaunchPresentationDebug(ProcessStartInfo processInfo, string clientExecutableName)
        {
            var value = ConfigurationManager.AppSettings["debug"];
            if (!bool.TryParse(value, out bool isDebug) || !isDebug)
            {
                return false;
            }

            var desktopName = DesktopHelper.Instance.DesktopName;
            Logger.LogVerbose(nameof(DeviceHelper), nameof(LaunchPresentationDebug), $"DesktopName : {desktopName}");
            if (string.IsNullOrEmpty(desktopName) || desktopName.ToLower().Contains("default"))
            {
                Logger.LogVerbose(nameof(DeviceHelper), nameof(LaunchPresentationDebug), $"Starting Client executable. Name : {clientExecutableName}");
                //Start in same session
                using (Process process = new Process())
                {
                    // Disposing the Process object releases only its handle; the started client
                    // keeps running.
                    process.StartInfo = processInfo;
                    process.Start();
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the client executable's signature against the agent's own executable in the same
        /// base directory; on failure it logs a critical entry and launches nothing. Its log
        /// entries carry the name ShowInteractiveUI, its only caller.
        /// </summary>
        private void LaunchSignedPresentationClient(ProcessStartInfo processInfo, string clientExecutablePath, string baseDir)
        {
            //Start in user session
            //Veify signature and proceed
            var verified = WindowsPipeAuthentication.VerifyFileSignature(new FileInfo(Path.Combine(baseDir, "VeltaLio.Windows.Agent.App.exe")), new FileInfo(clientExecutablePath));
            if (!verified)
            {
                Logger.LogCritical(nameof(DeviceHelper), nameof(ShowInteractiveUI), $"Verify file signature failed for filePath: {clientExecutablePath}");
                return;
            }
            Logger.LogInformation(nameof(DeviceHelper), nameof(ShowInteractiveUI), $"Verify file signature SUCCESS. Launching {clientExecutablePath}");
            // WinProcess starts the client as the current user, not in the agent's own context.
            using (WinProcess wp = new WinProcess(processInfo))
            {
                // Start the process in user context
                wp.StartProcessAsCurrentUser();
            }
            Logger.LogInformation(nameof(DeviceHelper), nameof(ShowInteractiveUI), $"Launched {clientExecutablePath}");
        }
        public override void SelfAppUninstall()
        {
            // Prefers the argument part of the uninstall string when it is non-empty, otherwise
            // the executable path. For example, ("a.exe", "") runs "a.exe", while ("a.exe", "b")
            // runs only "b". Results and errors are logged only; nothing is returned or thrown.
            var (exePath, args) = AppList.GetUninstallString(PRODUCT_NAME);
            var errorObj = string.Empty;
            bool isUninstalled = false;
            try
            {
                var uninstallCmd = string.IsNullOrEmpty(args) ? exePath : args;
                Logger.LogInformation(nameof(DeviceHelper), nameof(SelfAppUninstall), $"Uninstall Command: {exePath} {args}");
                if (!string.IsNullOrEmpty(uninstallCmd))
                {
                    Logger.LogInformation(nameof(DeviceHelper), nameof(SelfAppUninstall), $"Final Uninstall Command: {uninstallCmd}");
                    isUninstalled = AppList.UninstallApp(uninstallCmd, out errorObj);
                }
                else
                {
                    errorObj = "Unable to retreive uninstall command";
                }

                Logger.LogInformation(nameof(DeviceHelper), nameof(SelfAppUninstall), $"uninstallCmd: {uninstallCmd} , isUninstalled: {isUninstalled}, Error: {errorObj}");
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(DeviceHelper), nameof(SelfAppUninstall), e.Message);
            }
        }

        protected override async Task<IChannelWaitable<JMessage>> GetPresentationClientAsync(int timeout)
        {
            return await Task.Run(async () =>
            {
                // Waits up to 30 s for the presentation pipe inside Task.Run and returns the
                // connected client, or null if none connects.
                if (await IPC_Presentation.IsPresentationIpcConnectedAsync(30000))
                {
                    return IPC_Presentation.GetPresentationClient();
                }

                return await Task.FromResult<JPipeRemoteClient>(null);
            });
        }

        protected override IChannelWaitable<JMessage> GetPresentationClient()
        {
            // Returns whatever client IPC_Presentation holds at this moment, without waiting for a
            // connection.
            return IPC_Presentation.GetPresentationClient();
        }

        protected override async void OnClipboardEventEvent(ClipboardDataObject obj)
        {
            // An object equal to its type's default is dropped at once. Otherwise the relay waits
            // up to 30 s for a presentation connection and drops the data if none comes.
            var connected = !obj.Equals(default(ClipboardDataObject));

            if (connected)
            {
                connected = await IPC_Presentation.IsPresentationIpcConnectedAsync(30000);
            }

            if (connected)
            {
                var jMessage = new JMessage() { Action = "view.clipboarddata" };
                jMessage.SetData(obj);
                await IPC_Presentation.SendAsync(jMessage);
            }
        }

        /// <summary>
        /// Acuire Push Notification Handle
        /// </summary>
        /// <returns>bool</returns>
        public override async Task<bool> AcquirePushNotificationHandleAsync()
        {
            // Acquisition is refused, in this order, on Server Core, in debug mode, for products
            // other than "Assist", and while another acquisition runs; each refusal returns false.
            if (DeviceMode.Instance.IsServerCoreInstallation())
            {
                return false;
            }

            try
            {
                // A missing or unparsable "debug" setting leaves isDebug false, so acquisition
                // continues.
                bool.TryParse(ConfigurationManager.AppSettings["debug"], out bool isDebug);
                if (isDebug)
                {
                    Logger.LogInformation(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleAsync), "Debug mode is enabled. Ignore acquiring PNH");
                    return false;
                }

                var desktopName = DesktopHelper.Instance.DesktopName;
                Logger.LogInformation(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleAsync), $"Entry; SessionState: {SessionState}; Desktop: {desktopName}");

                if (!PRODUCT_NAME.Equals("Assist"))
                {
                    Logger.LogInformation(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleAsync), "Product is not Assist. Ignore acquiring PNH");
                    return false;
                }

                //create AcquirePushNotificationHandleTask
                if (_pnhTask != null)
                {
                    Logger.LogInformation(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleAsync), $"AcquirePushNotificationHandleTask is already running");
                    return false;
                }

                Logger.LogInformation(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleAsync), $"Creating new AcquirePushNotificationHandleTask");
                // Captured by the lambda below; it counts attempts from 1 up to
                // pushNotificationRetry.
                uint currentRetry = 1;
                _pnhTask = Task.Run(async () =>
                {
                    while (currentRetry <= pushNotificationRetry)
                    {
                        var success = await AcquirePushNotificationHandleTask();
                        Logger.LogInformation(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleAsync), $"AcquirePushNotificationHandleTask Success: {success}");
                        if (!success)
                        {
                            // The 30 s delay also follows the last failed attempt, before the loop
                            // ends with false.
                            await Task.Delay(30000);
                            currentRetry++;
                        }
                        else
                        {
                            return success;
                        }
                    }
                    return false;
                });

                var taskSuccess = await _pnhTask;
                // Cleared only after the awaited run finishes, so the guard above blocks overlap
                // for the whole run, delays included.
                _pnhTask = null;
                return taskSuccess;
            }
            catch (Exception e)
            {
                Logger.LogCritical(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleAsync), $"Exception {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Acquire Push Notificatione Handle Task
        /// Launch Modern App To Acquire PNH
        /// Wait For Notification Info File
        /// </summary>
        /// <returns>bool</returns>
        async Task<bool> AcquirePushNotificationHandleTask()
        {
            // Only a launcher exit code equal to STATUS_SUCCESS leads on to reading the info file.
            // The file's content is handed to UpdatePushNotificationHandleAsync, whose result
            // becomes this attempt's outcome.
            var modernAppStatus = LaunchModernAppViaLauncher("pnh");

            if (modernAppStatus == (int)HResult.PNotificationStatus.STATUS_SUCCESS)
            {
                Logger.LogInformation(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleTask), $"LaunchModernAppViaLauncher Success. ModernAppStatus 0X{modernAppStatus:X}");
                var info = await ReadPushNotificationInfo();
                return await UpdatePushNotificationHandleAsync(info);
            }

            Logger.LogWarning(nameof(DeviceHelper), nameof(AcquirePushNotificationHandleTask), $"LaunchModernAppViaLauncher Failed. ModernAppStatus: 0X{modernAppStatus:X}");
            return false;
        }

        /// <summary>
        /// Read Push Notification Info from Notification Info File
        /// </summary>
        /// <returns>PushNotificationInfo</returns>
        async Task<PushNotificationInfo> ReadPushNotificationInfo()
        {
            PushNotificationInfo notificationInfo = null;
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    // Uses the SID returned by GetLoggedOnUserSid for the current identity; a null
                    // result skips the file lookup and returns null.
                    var sidObj = WindowsIdentityExtensions.GetLoggedOnUserSid(identity);
                    if (sidObj == null)
                    {
                        Logger.LogError(nameof(DeviceHelper), nameof(ReadPushNotificationInfo), "GetLoggedOnUserSID returned null");
                        return notificationInfo;
                    }

                    var sid = sidObj.Value;
                    Logger.LogInformation(nameof(DeviceHelper), nameof(ReadPushNotificationInfo), $"LoggedOnUser Sid: {sid}");

                    var dirInfo = new DirectoryInfo(_notificationDir);
                    // Takes the first file, in GetFiles order, whose name contains the SID as a
                    // substring. A missing directory makes GetFiles throw, which the catch below
                    // turns into a null result.
                    var fileInfo = dirInfo.GetFiles().FirstOrDefault(f => f.Name.Contains(sid));
                    if (fileInfo == null)
                    {
                        Logger.LogError(nameof(DeviceHelper), nameof(ReadPushNotificationInfo), $"No matching file with loggedOnUserSid found in Assist-NS directory");
                        return notificationInfo;
                    }

                    Logger.LogInformation(nameof(DeviceHelper), nameof(ReadPushNotificationInfo), $"Reading From File: {fileInfo.Name}");
                    using (var fs = File.OpenRead(fileInfo.FullName))
                    {
                        notificationInfo = await PushNotificationInfo.Deserialize(fs);
                    }

                    return notificationInfo;
                }
            }
            catch (Exception e)
            {
                // Every failure path, exceptions included, returns null.
                Logger.LogCritical(nameof(DeviceHelper), nameof(ReadPushNotificationInfo), e.Message);
            }
            return notificationInfo;
        }

        /// <summary>
        /// Launch MSIX UWP App via Win32 application MSIXLauncher.exe
        /// </summary>
        /// <param name="args">Launch arguments</param>
        /// <returns>Process exit code or ERROR_NO_STATUS_CODE</returns>
        public int LaunchModernAppViaLauncher(string args)
        {
            // Empty or whitespace arguments return ERROR_NO_STATUS_CODE without starting anything.
            if (string.IsNullOrWhiteSpace(args))
            {
                Logger.LogWarning(nameof(DeviceHelper), nameof(LaunchModernAppViaLauncher), $"Argument cannot be null or empty");
                return (int)HResult.PNotificationStatus.ERROR_NO_STATUS_CODE;
            }

            if (DeviceMode.Instance.IsServerCoreInstallation())
            {
                Logger.LogInformation(nameof(DeviceHelper), nameof(LaunchModernAppViaLauncher), "Windows Server Core: MSIX launcher is not used.");
                return (int)HResult.PNotificationStatus.STATUS_FAILURE;
            }

            try
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                var path = Path.Combine(dir, _msixLauncherExecutableName);
                if (!File.Exists(path))
                {
                    Logger.LogWarning(nameof(DeviceHelper), nameof(LaunchModernAppViaLauncher), "Launcher process does not exist");
                    return (int)HResult.PNotificationStatus.STATUS_FAILURE;
                }

                var processInfo = new ProcessStartInfo(path)
                {
                    WorkingDirectory = dir,
                    Arguments = args,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                };
                using (WinProcess process = new WinProcess(processInfo))
                {
                    process.StartProcessAsCurrentUser();
                    const int WAIT_MS = 65 * 1000;//A little higher than Launcher timeout.
                    // If the launcher exits in time, its exit code is returned unchanged, so
                    // callers compare it with PNotificationStatus values; if not, STATUS_TIMEOUT
                    // is returned.
                    var exited = process.WaitForExit(WAIT_MS);
                    if (exited)
                    {
                        Logger.LogInformation(nameof(DeviceHelper), nameof(LaunchModernAppViaLauncher), $"Process exited with Exit Code: 0X{process.ExitCode:X}");
                        return process.ExitCode;
                    }
                }
                return (int)HResult.PNotificationStatus.STATUS_TIMEOUT;
            }
            catch (Exception e)
            {
                // Exceptions from the lookup, the start or the wait return ERROR_NO_STATUS_CODE,
                // the same code as invalid arguments.
                Logger.LogCritical(nameof(DeviceHelper), nameof(LaunchModernAppViaLauncher), $"Unable to launch modern app: {e.Message}");
                return (int)HResult.PNotificationStatus.ERROR_NO_STATUS_CODE;
            }
        }
    }
}
