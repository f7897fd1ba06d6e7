/*
 * Runs a named-pipe server for the presentation process and forwards each request that process
 * sends to ApplicationManager or its DeviceController, replying on the same channel. The static
 * fields hold the server and the current client channel, and every method here shares them. Start
 * must run before a client can connect. The send methods and IsPresentationIpcConnectedAsync only
 * succeed after OnChannelConnected has verified a connecting executable and stored its channel. A
 * later verified connection replaces the stored one, and the old channel is disposed if it is
 * still open.
 */
using VeltaLio.Application.Agent;
using VeltaLio.Device;
using VeltaLio.Diagnostics;
using PolicyInformation = VeltaLio.Device.ClientPolicyInformation;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Application.Communication;
using VeltaLio.Diagnostics.Audit;
using VeltaLio.Windows.Net.Pipes;
using System.Collections.Generic;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using JMessage = VeltaLio.Net.JMessage;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using ActionStatus = VeltaLio.Net.Pipes.ActionStatus;
using VeltaLio.Configuration;
using VeltaLio.Auth;
using VeltaLio.Application.Communication.Models;

namespace VeltaLio.Windows.Agent.App
{
    public class IPC_Presentation
    {
        /// <summary>
        /// Created by Start and null until then; Stop disposes it but keeps the reference.
        /// </summary>
        private static WindowsPipeServer pipeServer = null;
        /// <summary>
        /// Name passed to Open; the presentation side must connect with this exact name.
        /// </summary>
        static string PipeName = "VeltaLio.IPC.Windows.Agent.Presentation.Server";
        /// <summary>
        /// Most recent channel that passed the signature check in OnChannelConnected. The send
        /// methods use it, and it can be null, closed or already disposed.
        /// </summary>
        static JPipeRemoteClient remoteClient = null;

        /// <summary>
        /// Polls once a second until remoteClient is open or the timeout has passed, and returns
        /// the open state at that moment, so it can return true well before the timeout.
        /// </summary>
        public static async Task<bool> IsPresentationIpcConnectedAsync(int timeoutInMilliseconds = 30000)
        {
            Logger.LogVerbose(nameof(IPC_Presentation), nameof(IsPresentationIpcConnectedAsync),
               "Current ManagedThread Id: " + Thread.CurrentThread.ManagedThreadId.ToString());

            var lastTime = DateTime.Now;

            // Example: with a timeout of 2500 and no client, the checks happen at about 0, 1000
            // and 2000 ms, then exit at about 3000 ms, so the wait can overrun by up to one delay.
            // A timeout of 0 or less skips the loop entirely.
            while (!(remoteClient?.IsOpen == true) && (DateTime.Now - lastTime).TotalMilliseconds < timeoutInMilliseconds)
            {
                Logger.LogVerbose(nameof(IPC_Presentation), nameof(IsPresentationIpcConnectedAsync),
                    $"IPC connection with Presentation is not open. Wait for 1 second");
                await Task.Delay(1000);
            }

            Logger.LogVerbose(nameof(IPC_Presentation), nameof(IsPresentationIpcConnectedAsync),
               $"IPC connection with Presentation is open: {remoteClient?.IsOpen ?? false}. Done Waiting.");
            return remoteClient?.IsOpen ?? false;

        }

        /// <summary>
        /// Returns the stored channel without checking it, so callers must handle null or a closed
        /// channel.
        /// </summary>
        public static JPipeRemoteClient GetPresentationClient()
        {
            return remoteClient;
        }

        // Start Pipe Server IPC
        public static void Start()
        {
            Logger.LogVerbose(nameof(IPC_Presentation), nameof(Start), "Start");
            try
            {

                pipeServer = new WindowsPipeServer(false, true);

                // The handler is attached before Open, so a client that connects as soon as the
                // pipe exists is still handled.
                pipeServer.ChannelConnected += OnChannelConnected;

                pipeServer.Open(PipeName);
                Logger.LogVerbose(nameof(IPC_Presentation), nameof(Start), "IPC Server started");
            }
            catch (Exception ex)
            {
                // Failures are only logged; Start returns normally, and pipeServer may already be
                // assigned even though Open threw.
                Logger.LogError(nameof(IPC_Presentation), nameof(Start), ex);
            }
        }

        /// <summary>
        /// Only the server is disposed; remoteClient keeps its current channel.
        /// </summary>
        public static void Stop()
        {
            try
            {
                if (pipeServer != null)
                {
                    pipeServer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(IPC_Presentation), nameof(Stop), ex);
            }
        }


        /// <summary>
        /// Returns false without sending when no channel is open; otherwise returns the channel's
        /// own send result.
        /// </summary>
        public async static Task<bool> SendAsync(JMessage jMsg)
        {
            Logger.LogVerbose(nameof(IPC_Presentation), nameof(SendAsync), $"Send: JMessage: {jMsg}");
            bool retVal = false;
            if (remoteClient?.IsOpen ?? false)
            {
                Logger.LogVerbose(nameof(IPC_Presentation), nameof(SendAsync), $"Send ({remoteClient.GetHashCode()}) JMessage: {jMsg}");
                retVal = await remoteClient.SendAsync(jMsg);
            }
            return retVal;
        }

        /// <summary>
        /// Same guard as SendAsync, but it waits up to timeout milliseconds for a reply on the
        /// channel; null means no channel was open.
        /// </summary>
        public async static Task<JMessage> SendWaitAsync(JMessage message, int timeout = 3000)
        {
            Logger.LogVerbose(nameof(IPC_Presentation), nameof(SendWaitAsync), $"SendWait: JMessage: {message}");
            if (remoteClient?.IsOpen ?? false)
            {
                Logger.LogVerbose(nameof(IPC_Presentation), nameof(SendWaitAsync), $"Send ({remoteClient.GetHashCode()}) JMessage: {message}");
                return await remoteClient.SendWaitAsync(message, timeout);
            }
            return null;
        }

        /// <summary>
        /// Runs for each new pipe connection. Both executable paths are read from the pipe handle,
        /// then passed to VerifyFileSignature before the channel is used.
        /// </summary>
        static void OnChannelConnected(object sender, JPipeRemoteClient channel)
        {
            try
            {
                string clientProcessPath = WindowsPipeAuthentication.GetClientExecutablePath(channel.NamedPipeServer.SafePipeHandle);
                Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelConnected), $"GetClientExecutablePath : {clientProcessPath}");
                string serverProcessPath = WindowsPipeAuthentication.GetServerExecutablePath(channel.NamedPipeServer.SafePipeHandle);
                Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelConnected), $"GetServerExecutablePath : {serverProcessPath}");

                #region Authenticate client by its file signature

                // A failed check disconnects the new channel and returns before the assignment, so
                // remoteClient still points at the previous channel.
                if (!WindowsPipeAuthentication.VerifyFileSignature(new FileInfo(serverProcessPath), new FileInfo(clientProcessPath)))
                {
                    Logger.LogCritical(nameof(IPC_Presentation), nameof(OnChannelConnected), $"VerifyFileSignature Failed. Disconnecting NamedPipe connection with {clientProcessPath}.");
                    channel.Disconnect();
                    return;
                }

                #endregion

                Logger.LogInformation(nameof(IPC_Presentation), nameof(OnChannelConnected), $"Channel: {channel.GetHashCode()}, CurrentChannel: {remoteClient?.GetHashCode()}");
                // Handlers are attached and Receive started before the swap. Replies in
                // OnChannelMessageReceived go to the sending channel, not to remoteClient, so a
                // message that arrives during the swap is still answered on its own pipe.
                channel.Received += OnChannelMessageReceived;
                channel.Disconnected += OnChannelDisconnected;
                channel.Receive();

                // close old channel, if any.
                if (remoteClient?.IsOpen ?? false)
                {
                    remoteClient?.Dispose();
                }

                // From here on SendAsync and SendWaitAsync target this channel. A previous channel
                // that was already closed is dropped without Dispose.
                remoteClient = channel;
            }
            catch (Exception ex)
            {
                // If the exception happens before the assignment, the new channel is not stored.
                Logger.LogError(nameof(IPC_Presentation), nameof(OnChannelConnected), $"OnChannelConnected Channel Exception: {sender.GetHashCode()}, Exception: {ex}");
            }
        }

        /// <summary>
        /// Disposes whichever channel raised Disconnected. remoteClient is not cleared, so the send
        /// methods rely on its IsOpen check afterwards.
        /// </summary>
        static void OnChannelDisconnected(object sender, EventArgs e)
        {
            try
            {
                Logger.LogInformation(nameof(IPC_Presentation), nameof(OnChannelDisconnected), $" Client:  {(sender as JPipeRemoteClient).GetHashCode()}");
                (sender as IDisposable).Dispose();

            }
            catch (System.Exception ex)
            {
                // Failures while disposing are logged at verbose level only.
                Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelDisconnected), $"OnChannelDisconnected Channel Exception: {sender.GetHashCode()}, Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Because this is async void, the code raising Received does not await it, so exceptions
        /// must be caught inside. The try block covers every action. Some actions send a response
        /// and others send nothing.
        /// </summary>
        static async void OnChannelMessageReceived(object sender, JMessage message)
        {
            Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelConnected), $"OnChannelMessageReceived Channel: {sender.GetHashCode()}, JMessage: {message}");

            try
            {
                // If the sender is not a JPipeRemoteClient, pipeClient is null and the first reply
                // throws, which the catch below logs.
                JPipeRemoteClient pipeClient = sender as JPipeRemoteClient;
                // The response is built before dispatch. Any case that sends it without calling
                // SetData sends it with no payload.
                var resp = message.CreateResponse();

                switch (message.Action)
                {
                    case "launchui":
                        // Success is reported only after ShowUI completes without throwing.
                        await ApplicationManager.Instance.ShowUI();
                        resp.SetData(new ActionStatus() { Status = StatusResults.Success });
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"LaunchUI : {resp}");
                        break;

                    case "enrollmentinfo":
                        var enrollInfo = ApplicationManager.Instance.GetEnrollmentInfo();
                        // With no enrollment info the client gets a Failure ActionStatus, as on the
                        // service pipe.
                        if (enrollInfo == null)
                        {
                            resp.SetData(new ActionStatus() { Status = StatusResults.Failure });
                        }
                        else
                        {
                            resp.SetData(enrollInfo);
                        }
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"EnrollmentInfo : {resp}");
                        break;

                    case "device.masterdata":
                        // The master data is passed through unchanged as the reply payload.
                        var uimodel = ApplicationManager.Instance.DeviceController.GetMasterData();
                        resp.SetData(uimodel);
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"UI_MasterData : {resp}");
                        break;

                    case "device.loadtool":
                        // The result of LoadTools is returned as-is.
                        var uiLoadtoolmodel = ApplicationManager.Instance.DeviceController.LoadTools();
                        resp.SetData(uiLoadtoolmodel);
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"UI_LoadTools : {resp}");
                        break;

                    case "device.enroll":

                        // The whole request is handed to RegisterAsync, which reads its own
                        // arguments. Its result becomes the reply payload unchanged.
                        var enrollResp = await ApplicationManager.Instance.RegisterAsync(message);
                        resp.SetData(enrollResp);
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"Sending Register response - UI_Enroll: {resp}");
                        break;

                    case "device.unenroll":

                        // The boolean from Unregister is mapped to Success or Failure.
                        var unEnrollResp = ApplicationManager.Instance.Unregister();
                        resp.SetData(new ActionStatus() { Status = unEnrollResp ? StatusResults.Success : StatusResults.Failure });
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"UI_UnEnroll : {resp}");
                        break;

                    case "device.connect":

                        // The ownership value comes from local settings. The trace fields stay
                        // null when the request has no data or its data does not deserialize to
                        // ConnectArguments.
                        var deviceOwnership = SettingsDataContainer.Local.GetValue<int>("DeviceOwnership");
                        var connectDevice = new DeviceConnectModel(deviceOwnership, null, null);

                        if (message.HasData)
                        {
                            var connectArgs = message.GetData<ConnectArguments>();
                            if (connectArgs != null)
                            {
                                // Example: a request carrying TraceCorrelationId "abc" and a
                                // TraceSource yields a model with the stored ownership plus those
                                // two values. Without data, the model keeps ownership only.
                                connectDevice = new DeviceConnectModel(deviceOwnership, connectArgs.TraceCorrelationId, connectArgs.TraceSource);
                                Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"UI_Connect TraceCorrelationId: {connectArgs.TraceCorrelationId}; WakeUpReason: {connectArgs.TraceSource}");
                            }
                        }
                        var connectResp = await ApplicationManager.Instance.Connect(connectDevice);
                        resp.SetData(new ActionStatus() { Status = connectResp ? StatusResults.Success : StatusResults.Failure });
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"UI_Connect : {resp}");
                        break;

                    case "rc.getdisplays":
                        var displays = ApplicationManager.Instance.DeviceController.GetDisplays();
                        resp.SetData(displays);
                        await pipeClient.SendAsync(resp);
                        break;

                    case "rc.activedisplayid":
                        var activedisplay = ApplicationManager.Instance.DeviceController.GetActiveDisplay();
                        resp.SetData(activedisplay);
                        await pipeClient.SendAsync(resp);
                        break;

                    case "tool.disconnect":
                        // No null check: missing tool data throws, which is logged, and no reply
                        // is sent. Success is sent only after DisconnectAsync completes.
                        var tool = message.GetData<VeltaLio.Application.Communication.Models.Tool>();
                        await ApplicationManager.Instance.DeviceController.DisconnectAsync(tool.ToolId);
                        resp.SetData(new ActionStatus() { Status = StatusResults.Success });
                        await pipeClient.SendAsync(resp).SuppressContextFlow();
                        break;

                    case "device.pause":

                        // The paused flag is set before the request is read, so it stays true even
                        // if reading the data or calling Pause throws.
                        PolicyInformation.IsStreamingStatePaused = true;
                        var pause = message.GetData<VeltaLio.Application.Communication.Models.Display>();
                        ApplicationManager.Instance.DeviceController.Pause(pause.Id);
                        resp.SetData(new ActionStatus() { Status = StatusResults.Success });
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"UI_Pause : {resp}");
                        break;

                    case "device.resume":

                        // The flag is cleared before Resume runs, which mirrors the pause case.
                        PolicyInformation.IsStreamingStatePaused = false;
                        var resumeValue = message.GetData<VeltaLio.Application.Communication.Models.Display>();
                        ApplicationManager.Instance.DeviceController.Resume(resumeValue.Id);
                        resp.SetData(new ActionStatus() { Status = StatusResults.Success });
                        await pipeClient.SendAsync(resp);
                        Logger.LogVerbose(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"UI_Resume : {resp}");
                        break;

                    case "rc.setsecuritynotification":

                        // The policy type is set before the request is parsed. This action sends
                        // no response.
                        PolicyInformation.ClientSecurityPolicyType = 2;
                        var setsecuritynotification = message.GetData<VeltaLio.Application.Communication.Models.ElevateFeatureRequest>();
                        ApplicationManager.Instance.DeviceController.SendSecurtiyNotificationACL(setsecuritynotification.ElevateTypeText);
                        break;

                    case "view.elevatefeature.userconsent":
                        var elevateFeatureUserConsent = message.GetData<ElevateFeatureUserConsent>();
                        // A request without consent data is ignored, and no reply is sent.
                        if (elevateFeatureUserConsent == null) break;
                        ApplicationManager.Instance.DeviceController.ElevateFeatureResponse(elevateFeatureUserConsent.ElevateType,
                            elevateFeatureUserConsent.Response);
                        break;

                    case "view.ui.iunderstand":
                        // A one-way notification: the flag is set and nothing is sent back.
                        AuthProperties.HasPrivacyPolicyShown = true;
                        break;

                    case "view.pinprompt":
                        var tool_pin = message.GetData<VeltaLio.Application.Communication.Models.Tool>();
                        // The PIN from the tool data is stored in AuthProperties with no reply.
                        // Missing data throws and is logged.
                        AuthProperties.PIN = tool_pin.Pin;
                        break;

                    case "view.ui.proxy":
                        var validateproxy = message.GetData<ProxyCredential>();
                        // Missing credentials produce a Failure reply instead of an exception, and
                        // the stored proxy credentials are left unchanged.
                        if (validateproxy != null)
                        {
                            Proxy.SetWebProxyCredentials(validateproxy.UserName, validateproxy.Password);
                            resp.SetData(new ActionStatus() { Status = StatusResults.Success });
                        }
                        else
                        {
                            resp.SetData(new ActionStatus() { Status = StatusResults.Failure });
                        }
                        await pipeClient.SendAsync(resp);
                        break;

                    case "uninstall":

                        // No response is sent for uninstall.
                        ApplicationManager.Instance.DeviceController.SelfAppUninstall();
                        break;

                    case "view.ui.registerauditlogevent":
                        // These two actions only toggle audit event forwarding to the UI, and
                        // neither replies.
                        ApplicationManager.Instance.DeviceController.RegisterEventLoggerForUI();
                        break;

                    case "view.ui.unregisterauditlogevent":
                        ApplicationManager.Instance.DeviceController.UnRegisterEventLoggerForUI();
                        break;

                    case "view.ui.getlogsfolder":
                        var logsFolder = message.GetData<GetLogsFolder>();
                        // Only LogType 1 fills in the folder path. For any other type, or missing
                        // data, the empty response is still sent.
                        if (logsFolder?.LogType == 1)
                        {
                            resp.SetData(new GetLogsFolder() { FolderPath = EventLogger.AuditFilesPath });
                        }
                        await pipeClient.SendAsync(resp);
                        break;

                    case "view.ui.getlogfile":
                        var logFile = message.GetData<GetLogFile>();
                        // Unlike the folder request, other log types get no reply at all.
                        if (logFile?.LogType == 1)
                        {
                            var filePath = ApplicationManager.Instance.DeviceController.GetAuditFileFullPath();
                            resp.SetData(new GetLogFile() { FilePath = filePath });
                            await pipeClient.SendAsync(resp);
                        }
                        break;

                    case "view.ui.chat":
                        var userMessage = message.GetData<VeltaLio.Application.Communication.Messages.Message>();
                        // The chat message is forwarded without a null check, and nothing is sent
                        // back.
                        await ApplicationManager.Instance.DeviceController.SendChatAsync(userMessage).SuppressContextFlow();
                        break;

                    case "view.setlogstatus":
                        var logstatus = message.GetData<LogStatus>();
                        // Missing data throws here, which is logged, and the log status is not
                        // changed.
                        LogHelper.Instance.SetLogStatus(logstatus.IsDebugEnabled, logstatus.DebugLogEnabledTime);
                        break;

                    case "view.getlogstatus":
                        var log = message.GetData<LogStatus>();
                        if (log == null)break;
                        // The request object is reused: its two fields are overwritten with the
                        // current policy values and it is sent back as the reply.
                        log.IsDebugEnabled = PolicyInformation.IsDebugEnabled;
                        log.DebugLogEnabledTime = PolicyInformation.DebugLogEnabledTime;
                        resp.SetData(log);
                        await pipeClient.SendAsync(resp);
                        break;

                    case "view.exportlogfiles":
                        var exportlog = message.GetData<LogStatus>();
                        if (exportlog == null)break;
                        // ExportLogFiles returns a pair whose first item becomes Status and whose
                        // second becomes DownloadFilePath in the reply.
                        var export = LogHelper.Instance.ExportLogFiles(exportlog.NumberOfDays);
                        resp.SetData(new LogStatus() { Status = export.Item1, DownloadFilePath = export.Item2 });
                        await pipeClient.SendAsync(resp);
                        break;

                    case "view.clipboarddata":
                        var sendClipboardData = message.GetData<ClipboardData>();
                        // The clipboard data goes to the device controller, and no reply is sent.
                        await ApplicationManager.Instance.DeviceController.SendClipboardData(sendClipboardData).SuppressContextFlow();
                        break;

                    case "view.getclipboardsupportedformats":
                        // The supported formats are wrapped in a ClipboardData object, and only
                        // that field is filled.
                        List<ClipboardFormat> cbFormats = ApplicationManager.Instance.DeviceController.GetClipboardSupportedFormats();
                        resp.SetData(new ClipboardData() { ClipboardSupportedFormats = cbFormats });
                        await pipeClient.SendAsync(resp);
                        break;

                    default:
                        // Unknown actions are logged and get no response.
                        Logger.LogWarning(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"Dropping JMessage received: {message}");
                        break;

                }
            }
            catch (Exception ex)
            {
                // An exception stops the handler. If it happens before the send, the client
                // receives no reply.
                Logger.LogError(nameof(IPC_Presentation), nameof(OnChannelMessageReceived), $"OnChannelMessageReceived Channel Exception: {sender.GetHashCode()}, Exception: {ex}");
            }
        }
    }
}
