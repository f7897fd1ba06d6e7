/*
 * Hosts a local pipe server that accepts client channels and routes each incoming message by its
 * Action string to device-controller calls, usually answering with a response built from the
 * request. A new channel can only send "connection.bind" until a bind succeeds. A successful bind
 * adds the channel to the clients map, which is the membership test for every other action, and an
 * EMM_SERVICE bind also tags it "root", which the enroll and unenroll actions require. A
 * PRESENTATION bind records the channel in presentationClient and signals any
 * GetPresentationClientAsync callers blocked on the shared wait handle. Start must run first to
 * open the server. After that, connect, receive, disconnect and close events drive the state until
 * Stop or a server close clears it.
 */
using VeltaLio.Application.Communication;
using VeltaLio.Application.Communication.Messages;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Auth;
using VeltaLio.Configuration;
using VeltaLio.Device;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using VeltaLio.Diagnostics.Audit;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using VeltaLio.Utils;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace VeltaLio.Application.Agent
{
    public class CommunicationService
    {
        /// <summary>
        /// Bound channels, keyed by the channel's GetHashCode value. An entry is added only by a
        /// successful bind and removed on disconnect or server close. Every action other than
        /// "connection.bind" checks the sender's key here first.
        /// </summary>
        private readonly ConcurrentDictionary<int, IChannelWaitable<JMessage>> clients;
        private readonly IChannelDataContainer channelDataContainer;
        private readonly IDeviceController deviceController;
        /// <summary>
        /// Compared with the pipe client's impersonation user name when a PRESENTATION bind
        /// arrives, unless ValidateClientUser is false.
        /// </summary>
        private readonly string currentUser;
        private JPipeServer server;
        /// <summary>
        /// Channel from the most recent accepted PRESENTATION bind. It is reset to null when that
        /// channel disconnects or the server closes. It is read and written without waitLock.
        /// </summary>
        private IChannelWaitable<JMessage> presentationClient;
        /// <summary>
        /// Shared event that wakes GetPresentationClientAsync callers. It is non-null only while
        /// waiterCount is above zero, and it is created, set and disposed only under waitLock.
        /// </summary>
        private ManualResetEventSlim clientWaitHandle;
        private readonly object waitLock = new object();
        /// <summary>
        /// Number of callers currently holding clientWaitHandle. The caller that brings it back to
        /// zero clears the field and disposes the handle.
        /// </summary>
        private int waiterCount;
        /// <summary>
        /// Run after the reply to an "exit" message has been sent. Each Start call overwrites it,
        /// even a call that then returns early because a server is already open.
        /// </summary>
        private Action onClose;

        /// <summary>
        /// When false, both bind branches skip their user check: PRESENTATION no longer needs
        /// currentUser to match, and EMM_SERVICE no longer needs "root", yet still receives the
        /// "root" tag.
        /// </summary>
        public bool ValidateClientUser { get; set; } = true;

        public CommunicationService(IChannelDataContainer channelDataContainer, IDeviceController deviceController, string currentUser)
        {
            this.channelDataContainer = channelDataContainer;
            this.deviceController = deviceController;
            this.currentUser = currentUser;
            clients = new ConcurrentDictionary<int, IChannelWaitable<JMessage>>();
        }

        /// <summary>
        /// Returns the current value at once, without waiting; the result is null when no
        /// PRESENTATION bind is active.
        /// </summary>
        public IChannelWaitable<JMessage> GetPresentationClient()
        {
            return presentationClient;
        }

        /// <summary>
        /// On Linux returns presentationClient immediately. Elsewhere it blocks for up to timeout
        /// milliseconds until a PRESENTATION bind sets the shared handle, then returns the field. A
        /// timeout throws OperationCanceledException, which the catch logs, and the method then
        /// returns the field as it stands. Example: timeout 5000 with no bind gives an error log
        /// after about 5 s, a Warning log, and a null result.
        /// </summary>
        public async Task<IChannelWaitable<JMessage>> GetPresentationClientAsync(int timeout)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return presentationClient;
            }

            using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource())
            {
                ManualResetEventSlim waitHandle = null;
                try
                {
                    // CancelAfter accepts -1 as "never cancel", so -1 waits until a bind arrives.
                    // Another negative value throws before waitHandle is assigned, so the finally
                    // block leaves waiterCount unchanged.
                    cancellationTokenSource.CancelAfter(timeout);

                    if (presentationClient == null)
                    {
                        // Task.Yield makes the method return an incomplete task to its caller
                        // before the blocking Wait below runs.
                        await Task.Yield(); // Suppress the warning CS1998

                        // Concurrent callers share one handle. It stays in the field only while
                        // someone waits, so a bind can Set it.
                        lock (waitLock)
                        {
                            clientWaitHandle = clientWaitHandle ?? new ManualResetEventSlim(false);
                            waiterCount++;
                            waitHandle = clientWaitHandle;
                        }

                        // A client that bound before the handle existed is seen by this check.
                        if (presentationClient == null)
                        {
                            // Returns when a bind calls Set, or throws OperationCanceledException
                            // when the token fires; either way the finally block releases this
                            // caller's share of the handle.
                            waitHandle.Wait(cancellationTokenSource.Token);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches the timeout cancellation as well as real failures, so a timeout is
                    // logged as an error and never reaches the caller.
                    Logger.LogError(nameof(CommunicationService), nameof(GetPresentationClientAsync), ex);
                }
                finally
                {
                    // The last waiter clears the field and disposes the handle, so a bind that
                    // comes later does not touch a disposed handle.
                    if (waitHandle != null)
                    {
                        lock (waitLock)
                        {
                            // The handle is manual-reset and is never Reset, so once set it stays
                            // set until the last waiter disposes it. A caller that joins while a
                            // set handle is still held returns from Wait at once.
                            if (--waiterCount == 0)
                            {
                                clientWaitHandle = null;
                                waitHandle.Dispose();
                            }
                        }
                    }
                }
            }

            // The log level follows the outcome: Warning when no client is available, Information
            // otherwise.
            Logger.Log($"{nameof(CommunicationService)}.{nameof(GetPresentationClientAsync)} presentationClient isNull? {presentationClient == null}",
                presentationClient == null ? LogLevel.Warning : LogLevel.Information);
            
            return presentationClient;
        }

        /// <summary>
        /// Opens a JPipeServer on the given pipe name and subscribes to its connect and close
        /// events. When a server is already open it logs and returns. Any exception, including one
        /// from Open, is logged and not rethrown, so IsStarted is how a caller learns whether the
        /// server came up.
        /// </summary>
        public void Start(string name, Action onClose = null)
        {
            // Used only in the log text of this method.
            const int serverId = 27478;
            Logger.LogEnter(nameof(CommunicationService), nameof(Start));
            
            try
            {
                this.onClose = onClose;

                Logger.LogInformation(nameof(CommunicationService), nameof(Start), $"{serverId}");

                // The "== true" comparison makes a null server count as not running.
                if (server?.IsOpen == true)
                {
                    Logger.LogError(nameof(CommunicationService), nameof(Start), $"Server already running {serverId}");
                    return;
                }

                server = new JPipeServer();
                server.ChannelConnected += OnChannelConnected;
                server.Closed += OnServerClosed;
                server.Open(name);
                Logger.LogVerbose(nameof(CommunicationService), nameof(Start), "Successful");
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(CommunicationService), nameof(Start), ex);
            }

            Logger.LogExit(nameof(CommunicationService), nameof(Start));
        }

        /// <summary>
        /// Disposes the server, then takes each bound channel out of clients and disposes it.
        /// ConcurrentDictionary.Keys returns a snapshot, so removing entries while looping over it
        /// is allowed. TryRemove skips any key a concurrent disconnect has already removed, so this
        /// loop disposes each entry at most once.
        /// </summary>
        private void OnServerClosed(object sender, EventArgs e)
        {
            Logger.LogInformation(nameof(CommunicationService), nameof(OnServerClosed), $"{server?.GetHashCode()}");
            server?.Dispose();

            foreach (var key in clients.Keys)
            {
                if (clients.TryRemove(key, out var client))
                {
                    client.Dispose();
                }
            }

            // Clearing this does not signal clientWaitHandle, so current waiters keep waiting
            // until their timeout.
            presentationClient = null;
        }

        /// <summary>
        /// Every accepted connection is wired for messages and disconnects and starts receiving at
        /// once. It gets no clients entry until it sends a successful bind.
        /// </summary>
        private void OnChannelConnected(object sender, JPipeRemoteClient channel)
        {
            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelConnected), $"Channel : {channel.GetHashCode()} SafePipeHandle : {channel.SafePipeHandle}");
            channel.Received += OnChannelMessageReceived;
            channel.Disconnected += OnChannelDisconnected;
            channel.Receive();
        }

        /// <summary>
        /// Drops the channel from clients by its hash code, with key 0 when sender is null, and
        /// clears presentationClient when the hash codes match. It then disposes the sender if it
        /// implements IDisposable.
        /// </summary>
        private void OnChannelDisconnected(object sender, EventArgs e)
        {
            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelDisconnected), $"Channel: {sender?.GetHashCode()}");
            clients.TryRemove(sender?.GetHashCode() ?? 0, out var channel);

            if (presentationClient?.GetHashCode() == sender?.GetHashCode())
            {
                presentationClient = null;
            }

            (sender as IDisposable)?.Dispose();
        }

        /// <summary>
        /// True only after a Start that created a server which still reports itself open.
        /// </summary>
        public bool IsStarted => server != null && server.IsOpen;

        /// <summary>
        /// Closes and disposes the current server. Any exception from either call is logged and not
        /// rethrown.
        /// </summary>
        public void Stop()
        {
            try
            {
                server.Close();
                server.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(CommunicationService), nameof(Stop), ex);
            }
        }

        /// <summary>
        /// For the proxy-credential and PIN-prompt actions only the action name is returned, so
        /// their payloads are kept out of the log; those handlers below read a password and a PIN
        /// from them. Any other message, or null, is returned as is and formatted by the log
        /// interpolation.
        /// </summary>
        private static object DescribeForLog(JMessage message)
        {
            if (message != null && (message.Action == "view.ui.proxy" || message.Action == "view.pinprompt"))
            {
                return message.Action;
            }

            return message;
        }

        /// <summary>
        /// Handles each message in three stages: a bind is processed and answered, a sender not in
        /// clients is refused, and anything else is dispatched by Action. Because the handler is
        /// async void, the outer try is the only place its exceptions are observed. Some actions
        /// send no reply at all.
        /// </summary>
        private async void OnChannelMessageReceived(object sender, JMessage message)
        {
            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()}, JMessage: {DescribeForLog(message)}");

            try
            {
                var jClient = sender as IChannelWaitable<JMessage>;
                // Created before any branch so each case fills in the same response object; the
                // cases that never call SendAsync simply leave it unsent.
                var resp = message.CreateResponse();

                // Handled ahead of the membership check because this is the step that creates
                // membership. This branch always sends resp and returns, so the final log line
                // below is skipped.
                if (message.Action == "connection.bind")
                {
                    var impersonationUserName = (sender as JPipeRemoteClient).GetImpersonationUserName();
                    var bindMessage = message.GetData<Bind>();

                    // PRESENTATION: accepted when the impersonation user equals currentUser.
                    // Example: with currentUser "alice", a client impersonated as "bob" is
                    // disposed and logged as critical, unless ValidateClientUser is false.
                    if (bindMessage.Service == "PRESENTATION")
                    {
                        if (!ValidateClientUser || currentUser == impersonationUserName)
                        {
                            // Assigned before Set, so a waiter woken by Set reads the new client
                            // rather than null.
                            presentationClient = jClient;
                            lock (waitLock)
                            {
                                clientWaitHandle?.Set();
                            }
                            clients.TryAdd(jClient.GetHashCode(), jClient);
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        }
                        else
                        {
                            jClient.Dispose();
                            Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()}, UserName: {Environment.UserName}, ImpersonationUserName: {impersonationUserName}, JMessage: {message}");
                        }
                    }
                    else if (bindMessage.Service == "EMM_SERVICE")
                    {
                        // EMM_SERVICE: accepted only when the impersonation user is "root". The
                        // "root" tag added next is what the register, enroll, unregister and
                        // unenroll cases check for.
                        if (!ValidateClientUser || impersonationUserName == "root")
                        {
                            jClient.AddTag("root");

                            // Outside Linux the channel is handed to channelDataContainer and
                            // awaited. On macOS, when already enrolled, the push-notification
                            // handle is acquired, and then ConnectOnce is started with the stored
                            // DeviceOwnership and 30000 without being awaited. A fault in that
                            // connection is logged through the OnlyOnFaulted continuation.
                            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                            {
                                if (channelDataContainer != null)
                                {
                                    await channelDataContainer.SetChannelAsync(jClient).SuppressContextFlow();
                                }

                                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                                {
                                    Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"IsEnrolled: {deviceController.EnrollmentInfo.IsEnrolled}, IsInSession: {deviceController.IsInSession}");

                                    if (deviceController.EnrollmentInfo.IsEnrolled)
                                    {
                                        if (await deviceController.AcquirePushNotificationHandleAsync().SuppressContextFlow())
                                        {
                                            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), "Already Enrolled. AcquirePushNotificationHandleAsync Complete!");
                                        }

                                        int deviceOwnership = SettingsDataContainer.Local.GetValue<int>("DeviceOwnership");
                                        _ = deviceController.ConnectOnce(deviceOwnership, 30000).ContinueWith(
                                            t => Logger.LogError(nameof(CommunicationService), nameof(OnChannelMessageReceived), t.Exception),
                                            TaskContinuationOptions.OnlyOnFaulted);
                                    }
                                }
                            }

                            // Added only after the awaited platform steps, so the Success reply
                            // and membership both come after SetChannelAsync and the push-handle
                            // call finish.
                            clients.TryAdd(jClient.GetHashCode(), jClient);
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        }
                        else
                        {
                            jClient.Dispose();
                            Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()}, ImpersonationUserName: {impersonationUserName}, JMessage: {message}");
                        }
                    }
                    else
                    {
                        // Any other service name gets Failure and the channel stays unbound.
                        resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                    }

                    await jClient.SendAsync(resp).SuppressContextFlow();
                    return;
                }

                // An unbound channel's message is dropped with a critical log; no response is
                // sent.
                if (!clients.ContainsKey(jClient.GetHashCode()))
                {
                    Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()} Not Authenticated!, JMessage: {DescribeForLog(message)}");
                    return;
                }


                switch (message.Action)
                {
                    // Applied only on macOS and only when the sender's impersonation user is
                    // "root"; otherwise the message is ignored. No reply is sent in any case, and
                    // errors are logged inside this case.
                    case "ownershipinfo":
                    {
                        if (!message.HasData)
                        {
                            break;
                        }

                        try
                        {
                            string impersonationUserName = (sender as JPipeRemoteClient).GetImpersonationUserName();

                            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && impersonationUserName == "root")
                            {
                                var ownershipInfo = message.GetData<OwnershipInfo>();

                                if (ownershipInfo != null)
                                {
                                    Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Saving OwnershipInfo: {ownershipInfo.DeviceOwnership} from {impersonationUserName}");
                                    DeviceMode.Instance.DeviceOwnership = ownershipInfo.DeviceOwnership;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(nameof(CommunicationService), $"{nameof(OnChannelMessageReceived)}(Actions.OwnershipInfo)", ex);
                        }

                        break;
                    }
                    // The reply is sent before onClose runs, so the client receives Success before
                    // the callback starts any shutdown.
                    case "exit":
                    {
                        resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        onClose?.Invoke();
                        break;
                    }
                    // DeviceOwnership defaults to 0 when the payload is missing, null or fails to
                    // parse; a parse error is logged and Connect still runs with 0. The reply
                    // reflects the bool that Connect returns, and the call passes 180000 as its
                    // second argument.
                    case "connect":
                    {
                        ConnectArguments args = new ConnectArguments { DeviceOwnership = 0 };

                        if (message != null && message.HasData)
                        {
                            try
                            {
                                var msgCnctArgs = message.GetData<ConnectArguments>();

                                if (msgCnctArgs != null)
                                {
                                    args.DeviceOwnership = msgCnctArgs.DeviceOwnership;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(nameof(CommunicationService), $"{nameof(OnChannelMessageReceived)}(Actions.Connect)", ex);
                            }
                        }

                        bool bSuccess = await deviceController.Connect(args.DeviceOwnership, 180000).SuppressContextFlow();
                        resp.SetData(new ActionStatus { Status = bSuccess ? StatusResults.Success : StatusResults.Failure });
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Sending Connect response: {resp}");
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        
                        break;
                    }
                    // Success only for EnrollmentStatus.Enrolled; every other status is answered
                    // with Failure.
                    case "status":
                    {
                        if (deviceController.GetEnrollmentStatus() == EnrollmentStatus.Enrolled)
                        {
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        }
                        else
                        {
                            resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                        }

                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Sending Status response: {resp}");
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        break;
                    }
                    case "device.masterdata":
                    {
                        var masterData = deviceController.GetMasterData();
                        resp.SetData(masterData);
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_MasterData : {resp}");

                        break;
                    }
                    case "device.loadtool":
                    {
                        var toolList = deviceController.LoadTools();
                        resp.SetData(toolList);
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_LoadTools : {resp}");

                        break;
                    }
                    // Uses the DeviceOwnership value stored in local settings rather than the
                    // message payload. The bool from Connect is not read, so the reply is Success
                    // once Connect completes.
                    case "device.connect":
                    {
                        var deviceOwnership = SettingsDataContainer.Local.GetValue<int>("DeviceOwnership");
                        await deviceController.Connect(deviceOwnership, 180000).SuppressContextFlow();
                        resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_Connect : {resp}");

                        break;
                    }
                    case "rc.getdisplays":
                    {
                        var rct = deviceController.GetDisplays();
                        resp.SetData(rct);
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_GetDisplays : {resp}");

                        break;
                    }
                    case "rc.activedisplayid":
                    {
                        var rct = deviceController.GetActiveDisplay();
                        resp.SetData(rct);
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_GetActiveDisplayId : {resp}");

                        break;
                    }
                    // The tool id comes from the Tool payload, and Success is sent after the
                    // disconnect completes.
                    case "tool.disconnect":
                    {
                        await deviceController.DisconnectAsync(message.GetData<Tool>().ToolId).SuppressContextFlow();
                        resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        break;

                    }
                    // Pause and Resume are synchronous calls keyed by the Display payload's Id,
                    // and each replies Success once the call returns.
                    case "device.pause":
                    {
                        deviceController.Pause(message.GetData<Display>().Id);
                        resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), "UI_Pause : " + resp);

                        break;
                    }
                    case "device.resume":
                    {
                        deviceController.Resume(message.GetData<Display>().Id);
                        resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_Resume : {resp}");
                        break;
                    }
                    // The consent is passed on without any reply.
                    case "view.elevatefeature.userconsent":
                    {
                        ElevateFeatureUserConsent elevateFeatureUserConsent = message.GetData<ElevateFeatureUserConsent>();
                        deviceController.ElevateFeatureResponse(elevateFeatureUserConsent.ElevateType, elevateFeatureUserConsent.Response);
                        break;
                    }
                    // Only sets the shared flag; no reply is sent.
                    case "view.ui.iunderstand":
                    {
                        AuthProperties.HasPrivacyPolicyShown = true;
                        break;
                    }
                    // A missing Tool payload stores null as the PIN. No reply is sent, and
                    // DescribeForLog keeps this payload out of the logs.
                    case "view.pinprompt":
                    {
                        AuthProperties.PIN = message.GetData<Tool>()?.Pin;
                        break;
                    }
                    // Success only when the payload deserializes to a non-null credential;
                    // otherwise Failure, and the proxy settings are left unchanged.
                    case "view.ui.proxy":
                    {
                        var proxyCredential = message.GetData<ProxyCredential>();

                        if (proxyCredential != null)
                        {
                            VeltaLio.Net.Proxy.SetWebProxyCredentials(proxyCredential.UserName, proxyCredential.Password);
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        }
                        else
                        {
                            resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                        }

                        await jClient.SendAsync(resp).SuppressContextFlow();
                        break;
                    }
                    // The locale is null when the payload is missing. The awaited result is
                    // returned inside a StatusInfo rather than an ActionStatus.
                    case "view.ui.getlatestlocalepolicies":
                    {
                        string locale = message.GetData<LocaleInfo>()?.Locale;
                        resp.SetData(new StatusInfo { Status = await deviceController.GetLatestLocalePoliciesAsync(locale).SuppressContextFlow() });
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        break;
                    }
                    // A null notification is ignored without a reply, and this case never sends a
                    // reply.
                    case "rc.setsecuritynotification":
                    {
                        SecurityNotification securityNotification = message.GetData<SecurityNotification>();

                        if (securityNotification == null)
                        {
                            break;
                        }

                        deviceController.SendSecurtiyNotificationACL(securityNotification.Notification);
                        break;
                    }
                    case "rc.clearsecuritynotification":
                    {
                        // Clear is always called with 0 and sends no reply.
                        deviceController.ClearSecurtiyNotificationACL(0);
                        break;
                    }
                    case "view.ui.registerauditlogevent":
                    {
                        deviceController.RegisterEventLoggerForUI();

                        break;
                    }
                    case "view.ui.unregisterauditlogevent":
                    {
                        deviceController.UnRegisterEventLoggerForUI();
                        break;
                    }
                    // Only the Audit log type fills in FolderPath. For any other type the response
                    // is still sent, with no data set.
                    case "view.ui.getlogsfolder":
                    {
                        var getLogsFolder = message.GetData<GetLogsFolder>();

                        if (getLogsFolder?.LogType == LogType.Audit)
                        {
                            resp.SetData(new GetLogsFolder { FolderPath = EventLogger.AuditFilesPath });
                        }

                        await jClient.SendAsync(resp).SuppressContextFlow();
                        break;
                    }
                    // Unlike the folder case, a reply is sent only for the Audit log type; other
                    // types get none.
                    case "view.ui.getlogfile":
                    {
                        var getLogFile = message.GetData<GetLogFile>();

                        if (getLogFile?.LogType == LogType.Audit)
                        {
                            string eventLogLatestFile = deviceController.GetAuditFileFullPath();
                            resp.SetData(new GetLogFile { FilePath = eventLogLatestFile });
                            await jClient.SendAsync(resp).SuppressContextFlow();
                        }

                        break;
                    }
                    // Only a Success status starts the uninstall; any other status is logged as
                    // declined. No reply is sent.
                    case "view.showuninstallconsent":
                    {
                        var statusInfo = message.GetData<ActionStatus>();

                        if (statusInfo.Status == StatusResults.Success)
                        {
                            deviceController.SelfAppUninstall();
                        }
                        else
                        {
                            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), "Uninstall declined by user");
                        }

                        break;
                    }
                    case "launchui":
                    {
                        deviceController.ShowInteractiveUI();
                        resp.SetData(new ActionStatus { Status = StatusResults.Success });
                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"LaunchUI : {resp}");

                        break;
                    }
                    // Settings are saved after RegisterAsync completes, and the reply reflects
                    // IsEnrolled read afterwards. When enrolled, ConnectOnce(0, 30000) is awaited
                    // only after the reply is sent, so the client does not wait for the
                    // connection.
                    case "register":
                    case "device.enroll":
                    {
                        // Only a channel tagged "root" at bind time may enroll. Other channels get
                        // a Failure response.
                        if (jClient.GetTag<string>() == "root")
                        {
                            channelDataContainer?.Lazy();

                            var info = message.GetData<RegistrationInfo>();

                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Registering with RegistrationInfo: {info}");

                            await deviceController.RegisterAsync(info).SuppressContextFlow();
                            SettingsDataContainer.Local.Save();

                            var enrollmentInfo = deviceController.EnrollmentInfo;
                            resp.SetData(new ActionStatus { Status = enrollmentInfo.IsEnrolled ? StatusResults.Success : StatusResults.Failure });
                            await jClient.SendAsync(resp).SuppressContextFlow();

                            if (enrollmentInfo.IsEnrolled)
                            {
                                Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), "Action.Register Complete. Try Connect Once with DeviceOwnershipType: 0");
                                await deviceController.ConnectOnce(0, 30000).SuppressContextFlow();
                            }
                        }
                        else
                        {
                            resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                            Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel:{jClient.GetHashCode()}, Tag:{jClient.GetTag<string>()}");
                            await jClient.SendAsync(resp).SuppressContextFlow();
                        }

                        break;
                    }
                    // A null result is answered with an ActionStatus of Failure instead of the
                    // enrollment info, so the client receives a different payload type in each
                    // case.
                    case "enrollmentinfo":
                    {
                        var enrollmentInfo = deviceController.GetEnrollmentInfo();

                        if (enrollmentInfo != null)
                        {
                            resp.SetData(enrollmentInfo);
                        }
                        else
                        {
                            resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                        }

                        await jClient.SendAsync(resp).SuppressContextFlow();
                        Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"EnrollmentInfo : {resp}");

                        break;
                    }
                    // The response is filled in before settings are saved, and it is sent only
                    // after the save completes.
                    case "device.unenroll":
                    case "unregister":
                    {
                        // Same rule as for enroll: only a root-tagged channel may unenroll, and a
                        // refusal is logged and answered with Failure.
                        if (jClient.GetTag<string>() == "root")
                        {
                            channelDataContainer?.Lazy();

                            bool success = await deviceController.UnregisterAsync().SuppressContextFlow();
                            resp.SetData(new ActionStatus { Status = success ? StatusResults.Success : StatusResults.Failure });
                            SettingsDataContainer.Local.Save();

                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"{message.Action} : {resp}");
                        }
                        else
                        {
                            resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                            Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel:{jClient.GetHashCode()}, Tag:{jClient.GetTag<string>()}");
                            await jClient.SendAsync(resp).SuppressContextFlow();
                        }

                        break;
                    }
                    // The chat message is forwarded and no reply is sent.
                    case "view.ui.chat":
                    {
                        var chatMsg = message.GetData<Message>();
                        await deviceController.SendChatAsync(chatMsg).SuppressContextFlow();
                        break;
                    }
                }

                // Reached by every action past the membership check, including unknown ones that
                // match no case and get no reply.
                Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()}, JMessage: {DescribeForLog(message)}, Response {resp}");
            }
            catch (Exception ex)
            {
                // A throw in any case, including a failing SendAsync, ends up here; if it happens
                // before the send, the client gets no reply.
                Logger.LogError(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"OnChannelMessageReceived Channel: {sender.GetHashCode()}, Exception: {ex}");
            }
        }
    }
}
