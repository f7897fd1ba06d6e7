/*
 * Runs a named-pipe server for local processes, checks each connecting peer process and its user,
 * and passes their action messages to the device controller and to process-wide settings. Start
 * opens a JPipeServer. Its connect handler validates the peer and starts the read loop, and every
 * message then arrives in OnChannelMessageReceived. A channel must first send connection.bind for
 * PRESENTATION or EMM_SERVICE. Only binders that pass the user check join the clients table, and
 * other actions from channels outside it are dropped. The presentation channel is also kept on its
 * own, and GetPresentationClientAsync callers share a wait handle with the bind path under
 * waitLock.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Diagnostics;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using VeltaLio.Utils;
using VeltaLio.Configuration;
using VeltaLio.Device;
using System.Runtime.InteropServices;
using VeltaLio.Device.Sys;
using VeltaLio.Auth;
using VeltaLio.Windows.Utils;
using System.Collections.Generic;
using VeltaLio.Application.Communication;
using VeltaLio.Application.Communication.Models;
using Newtonsoft.Json;
using VeltaLio.Serialization;
using ActionStatus = VeltaLio.Net.Pipes.ActionStatus;

namespace VeltaLio.Application.Agent
{
    /// <summary>
    /// Holds at most one server at a time. All channel state lives in the fields below and is
    /// shared between the pipe event handlers and callers of the presentation accessors.
    /// </summary>
    public class CommunicationService
    {
        /// <summary>
        /// When false, the bind step skips both user checks: any PRESENTATION binder is accepted
        /// and any EMM_SERVICE binder gets the root tag, whatever its impersonation name.
        /// Peer-process validation in OnChannelConnected still runs.
        /// </summary>
        public bool ValidateClientUser { get; set; } = true;
        /// <summary>
        /// Null until the first Start, then replaced each time Start finds no open server.
        /// </summary>
        private JPipeServer server;
        /// <summary>
        /// Set by a successful PRESENTATION bind, where a later bind overwrites it. Cleared on
        /// server close or when that same channel disconnects.
        /// </summary>
        private IChannelWaitable<JMessage> presentationClient;
        /// <summary>
        /// Created by the first waiter and disposed by the last, so it is null whenever nobody is
        /// waiting. It is only read, replaced or Set while waitLock is held.
        /// </summary>
        private ManualResetEventSlim clientWaitHandle;
        private readonly object waitLock = new object();
        /// <summary>
        /// Number of callers currently holding the shared handle inside GetPresentationClientAsync;
        /// guarded by waitLock.
        /// </summary>
        private int waiterCount;
        /// <summary>
        /// Callback passed to Start; it runs after an exit message has been answered.
        /// </summary>
        private Action onClose;
        /// <summary>
        /// Channels that completed a bind, keyed by the channel's GetHashCode. Presence in this
        /// table is what lets a channel use any action other than connection.bind.
        /// </summary>
        private readonly ConcurrentDictionary<int, IChannelWaitable<JMessage>> clients;
        /// <summary>
        /// Store read for the DeviceOwnership value and saved after enroll or unenroll.
        /// </summary>
        private readonly IPersistentDataContainer persistentDataContainer;
        /// <summary>
        /// May be null; each use below checks for null first.
        /// </summary>
        private readonly IChannelDataContainer channelDataContainer;
        private readonly IDeviceController deviceController;
        private readonly IPlatformInfo platformInfo;
        /// <summary>
        /// Compared with the impersonation user name of a PRESENTATION binder.
        /// </summary>
        private readonly string currentUser;

        /// <summary>
        /// When platformInfo is omitted or null, a new PlatformInfo is used. The clients table
        /// starts empty, and nothing listens until Start.
        /// </summary>
        public CommunicationService(IPersistentDataContainer persistentDataContainer, IChannelDataContainer channelDataContainer, IDeviceController deviceController, string currentUser, IPlatformInfo platformInfo = default)
        {
            this.persistentDataContainer = persistentDataContainer;
            this.channelDataContainer = channelDataContainer;
            this.deviceController = deviceController;
            this.currentUser = currentUser;
            this.platformInfo = platformInfo ?? new PlatformInfo();
            this.clients = new ConcurrentDictionary<int, IChannelWaitable<JMessage>>();
        }

        /// <summary>
        /// Same as the main constructor, but with SettingsDataContainer.Local as the persistent
        /// store.
        /// </summary>
        public CommunicationService(IChannelDataContainer channelDataContainer, IDeviceController deviceController, string currentUser, IPlatformInfo platformInfo = default)
            : this(
                  persistentDataContainer: SettingsDataContainer.Local,
                  channelDataContainer: channelDataContainer,
                  deviceController: deviceController,
                  currentUser: currentUser,
                  platformInfo: platformInfo)
        {
        }

        /// <summary>
        /// Returns the current presentation channel without waiting. It is null if no channel has
        /// bound or the bound one has since gone away.
        /// </summary>
        public IChannelWaitable<JMessage> GetPresentationClient() => this.presentationClient;

        /// <summary>
        /// timeout is in milliseconds and goes to CancelAfter. Example: with timeout 5000 and no
        /// bind, the token fires after 5 s and Wait throws OperationCanceledException. The catch
        /// logs it, and the method returns null at Warning level. If a presentation client is
        /// already set, it is returned without creating a handle.
        /// </summary>
        public async Task<IChannelWaitable<JMessage>> GetPresentationClientAsync(int timeout)
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                ManualResetEventSlim waitHandle = null;
                try
                {
                    // With -1, CancelAfter never cancels, so the wait lasts until a bind. Other
                    // negative values throw, and the catch below logs that.
                    tokenSource.CancelAfter(timeout);
                    if (this.presentationClient is null)
                    {
                        // Yield returns a Task to the caller before the blocking Wait below runs.
                        // From here on, the method blocks the thread it resumes on until Set or
                        // cancellation.
                        await Task.Yield();
                        // Concurrent callers share one handle. The handle lives only while someone
                        // is waiting. With no waiter, the Set in the bind handler is skipped.
                        lock (this.waitLock)
                        {
                            this.clientWaitHandle = this.clientWaitHandle ?? new ManualResetEventSlim();
                            // The waiter is counted before it uses the handle, so another caller's
                            // finally block cannot dispose the handle while this one still waits
                            // on it.
                            this.waiterCount++;
                            waitHandle = this.clientWaitHandle;
                        }
                        // A client that bound before the handle existed is seen by this check.
                        if (this.presentationClient is null)
                        {
                            // Returns when the bind handler calls Set, and throws
                            // OperationCanceledException when the token fires.
                            waitHandle.Wait(tokenSource.Token);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Timeouts land here too, so a timed-out call logs an error and still falls
                    // through to return whatever presentationClient holds.
                    Logger.LogError(nameof(CommunicationService), nameof(GetPresentationClientAsync), ex);
                }
                finally
                {
                    // The last waiter nulls and disposes the handle so a later bind never Sets an
                    // already-disposed handle.
                    if (waitHandle != null)
                    {
                        lock (this.waitLock)
                        {
                            // Example: two callers wait. The first to leave takes the count from 2
                            // to 1 and keeps the handle. The second takes it to 0, nulls the field
                            // and disposes the handle.
                            if (--this.waiterCount == 0)
                            {
                                this.clientWaitHandle = null;
                                waitHandle.Dispose();
                            }
                        }
                    }
                }
                // Logged at Warning when the wait ended without a client, and at Info otherwise.
                Logger.Log($"{nameof(CommunicationService)}.{nameof(GetPresentationClientAsync)} presentationClient isNull? {this.presentationClient is null}"
                    , this.presentationClient is null ? LogLevel.Warning : LogLevel.Info);
                // The field is read again after the wait, so a bind that landed just after a
                // timeout is still returned.
                return this.presentationClient;
            }

        }

        /// <summary>
        /// name is the pipe name given to JPipeServer.Open. onClose replaces any earlier callback
        /// even when the server is already open and the call returns early.
        /// </summary>
        public void Start(string name, Action onClose = null)
        {
            // Written to the log as-is on entry and in the already-running error.
            const int method = 27478;
            Logger.LogEnter(nameof(CommunicationService), nameof(Start));

            try
            {
                this.onClose = onClose;
                Logger.LogInformation(nameof(CommunicationService), nameof(Start), $"{method}");

                // A null server, or one that exists but is no longer open, counts as not running
                // and is replaced below.
                if (this.server?.IsOpen ?? false)
                {
                    Logger.LogError(nameof(CommunicationService), nameof(Start), $"Server already running {method}");
                    return;
                }

                // Handlers are attached before Open, so a connection that arrives right after Open
                // is already handled.
                this.server = new JPipeServer();
                this.server.ChannelConnected += OnChannelConnected;
                this.server.Closed += OnServerClosed;
                this.server.Open(name);
                Logger.LogVerbose(nameof(CommunicationService), nameof(Start), "Successful");
            }
            catch (Exception ex)
            {
                // Failures, including those from Open, are logged and not rethrown; callers can
                // check IsStarted afterwards.
                Logger.LogError(nameof(CommunicationService), nameof(Start), ex);
            }

            Logger.LogExit(nameof(CommunicationService), nameof(Start));

        }

        /// <summary>
        /// Disposes the server and every tracked client and clears the presentation channel.
        /// GetPresentationClient then returns null until a new bind on a new server.
        /// </summary>
        private void OnServerClosed(object sender, EventArgs e)
        {
            Logger.LogInformation(nameof(CommunicationService), nameof(OnServerClosed), $"{this.server?.GetHashCode()}");
            this.server?.Dispose();
            // Each key is taken out with TryRemove before its channel is disposed, so a key
            // already removed by a concurrent disconnect is skipped.
            foreach (var key in this.clients.Keys)
            {
                if (this.clients.TryRemove(key, out var val))
                    val.Dispose();
            }

            this.presentationClient = null;
        }

        /// <summary>
        /// Runs for each new pipe connection. The channel is only wired to the message and
        /// disconnect handlers if the peer process passes validation; otherwise it is disposed and
        /// never reads a message.
        /// </summary>
        private void OnChannelConnected(object sender, JPipeRemoteClient channel)
        {
            if (channel is null)
            {
                Logger.LogError(nameof(CommunicationService), nameof(OnChannelConnected), "The channel for validation of the peer process is null");
                return;
            }

            bool isPeerValidated = false;

            // On macOS the device controller checks the peer's signing certificate through the
            // socket handle. On every other platform LinuxPeerAuth checks the pipe handle.
            if (this.platformInfo.IsOSPlatform(OSPlatform.OSX))
            {
                var socketHandle = channel.GetSocketHandle();
                isPeerValidated = this.deviceController.ValidatePeerForSigningCertificate(socketHandle);
            }
            else
            {
                isPeerValidated = LinuxPeerAuth.VerifyClientPeer(channel.NamedPipeServer.SafePipeHandle, "PIPE");
            }

            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelConnected), $"Socket handle validation for peer process is: { isPeerValidated }");

            if (isPeerValidated)
            {
                Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelConnected), $"Channel : {channel.GetHashCode()}");
                channel.Received += OnChannelMessageReceived;
                channel.Disconnected += OnChannelDisconnected;
                // Receive starts the read loop and returns. Messages arrive through the Received event.
                channel.Receive();
            }
            else
            {
                channel.Dispose();
                Logger.LogError(nameof(CommunicationService), nameof(OnChannelConnected), $"Channel: {channel.GetHashCode()} failed peer validation and was disconnected.");
            }
        }



        /// <summary>
        /// Removes the channel from the clients table by hash code, clears the presentation slot if
        /// it held this channel, then disposes the sender.
        /// </summary>
        private void OnChannelDisconnected(object sender, EventArgs e)
        {
            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelDisconnected), $"Channel: {sender?.GetHashCode()}");
            // A null sender gives key 0, and TryRemove returns false if nothing is stored under
            // that key.
            this.clients.TryRemove(sender?.GetHashCode() ?? 0, out var value);

            // Matches by hash code, the same key the clients table uses.
            if (this.presentationClient?.GetHashCode() is int id && sender?.GetHashCode() is int sid && id == sid)
                this.presentationClient = null;

            (sender as IDisposable)?.Dispose();
        }

        /// <summary>
        /// False before Start and whenever the current server reports that it is not open.
        /// </summary>
        public bool IsStarted => this.server != null && this.server.IsOpen;

        /// <summary>
        /// Needs a server created by Start; otherwise the null access throws and is logged here.
        /// Errors from Close or Dispose are also logged and not rethrown.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.server.Close();
                this.server.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(CommunicationService), nameof(Stop), ex);
            }
        }

        /// <summary>
        /// For view.ui.proxy and view.pinprompt only the action name is returned, so the
        /// credentials or PIN in the payload are not written to the log. Any other message, null
        /// included, is returned whole.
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
        /// async void event handler, so every exception, including those from awaited sends, has to
        /// be caught inside; the outer catch does this. A channel's first useful message is
        /// connection.bind, and later messages go through the clients-table check and then the
        /// action switch.
        /// </summary>
        private async void OnChannelMessageReceived(object sender, JMessage message)
        {
            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()}, JMessage: {DescribeForLog(message)}");

            try
            {
                var jClient = sender as IChannelWaitable<JMessage>;
                // The response is created up front. Branches that set no data still send it bare,
                // and branches that never call SendAsync leave the peer without a reply.
                JMessage resp = message.CreateResponse();

                // Every connection.bind is answered, even for unknown services. It is the only
                // action accepted before the channel is in the clients table.
                if (message.Action == "connection.bind")
                {
                    var impersonationUserName = (sender as JPipeRemoteClient)?.GetImpersonationUserName();
                    var bind = message.GetData<Bind>();
                    if (bind.Service == "PRESENTATION")
                    {
                        // A PRESENTATION binder is accepted when checks are off, when its
                        // impersonation name equals currentUser, or on Linux whatever the user.
                        if (!this.ValidateClientUser || this.currentUser == impersonationUserName || this.platformInfo.IsOSPlatform(OSPlatform.Linux))
                        {
                            // Assigned before Set() on the handle, so a woken waiter reads the new
                            // client when it returns.
                            this.presentationClient = jClient;
                            lock (this.waitLock)
                            {
                                // Done under waitLock so the handle cannot be disposed between the
                                // null check and Set. With no waiter the handle is null and
                                // nothing happens.
                                this.clientWaitHandle?.Set();
                            }
                            // If the same hash code is already present, TryAdd returns false and
                            // leaves the table unchanged.
                            this.clients.TryAdd(jClient.GetHashCode(), jClient);
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Presentation client connected: {impersonationUserName}");
                        }
                        else
                        {
                            // Rejected binders are disposed and logged at Critical, and the
                            // response sent below carries no status data.
                            jClient.Dispose();
                            Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()}, UserName: {Environment.UserName}, ImpersonationUserName: {impersonationUserName}, JMessage: {message}");
                        }
                    }
                    else if (bind.Service == "EMM_SERVICE")
                    {
                        // EMM_SERVICE binds require the impersonation name root unless checks are
                        // off. The root tag set here is what enroll and unenroll test later.
                        if (!this.ValidateClientUser || impersonationUserName == "root")
                        {
                            jClient.AddTag("root");
                            // On Linux the bind skips the channel-container and push-handle steps
                            // and the channel goes straight into the table.
                            if (!platformInfo.IsOSPlatform(OSPlatform.Linux))
                            {
                                // On non-Linux platforms the channel is first handed to the
                                // channel container, when there is one.
                                if (this.channelDataContainer != null)
                                    await this.channelDataContainer.SetChannelAsync(jClient).SuppressContextFlow();

                                if (platformInfo.IsOSPlatform(OSPlatform.OSX))
                                {
                                    var enrollmentInfo = this.deviceController.EnrollmentInfo;
                                    Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"IsEnrolled: {enrollmentInfo.IsEnrolled}, IsInSession: {this.deviceController.IsInSession}");

                                    if (enrollmentInfo.IsEnrolled)
                                    {
                                        // The result only decides whether success is logged; the
                                        // ownership reconnect below runs either way.
                                        if (await this.deviceController.AcquirePushNotificationHandleAsync().SuppressContextFlow())
                                        {
                                            Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Already Enrolled. AcquirePushNotificationHandleAsync Complete!");
                                        }

                                        // Same stored key that device.connect reads; the value
                                        // feeds the ConnectOnce call below.
                                        var ownership = this.persistentDataContainer.GetValue<int>("DeviceOwnership");
                                        // On macOS an already-enrolled device reconnects once with
                                        // the stored ownership value, for up to 30_000 ms (30 s),
                                        // without holding up the bind.
                                        _ = this.deviceController.ConnectOnce(ownership, 30_000).ContinueWith(
                                            t => Logger.LogError(nameof(CommunicationService), nameof(OnChannelMessageReceived), t.Exception),
                                            TaskContinuationOptions.OnlyOnFaulted);
                                    }
                                }
                            }
                            // The channel joins the clients table only after the channel container
                            // and the macOS push-handle steps have completed. Messages it sends
                            // before then fall into the unauthenticated branch.
                            this.clients.TryAdd(jClient.GetHashCode(), jClient);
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
                        // Any other service name gets Failure and is not added to the clients
                        // table.
                        resp.SetData(new ActionStatus { Status = StatusResults.Failure });

                    }
                    // Sent after the branch finishes, so on macOS the reply waits for the
                    // channel-container and push-handle steps.
                    await jClient.SendAsync(resp).SuppressContextFlow();
                    return;
                }

                // Channels are looked up by hash code. A channel that never bound, or whose bind
                // was rejected, gets no reply and only a Critical log entry.
                if (!this.clients.ContainsKey(jClient.GetHashCode()))
                {
                    Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()} Not Authenticated!, JMessage: {DescribeForLog(message)}");
                    return;
                }

                // Actions without a matching case fall through to the final log line and get no
                // reply.
                switch (message.Action)
                {
                    // Only acted on for a root impersonation user on macOS, and never answered.
                    // DeviceMode.Instance is process-wide, so a saved value applies beyond this
                    // channel.
                    case "ownershipinfo":
                        {
                            if (message.HasData)
                            {
                                try
                                {
                                    var impersonationUserName = (sender as JPipeRemoteClient)?.GetImpersonationUserName();
                                    if (this.platformInfo.IsOSPlatform(OSPlatform.OSX) && impersonationUserName == "root")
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
                                    break;
                                }
                            }
                            break;
                        }
                    // The reply is sent before onClose runs, so the peer gets Success even if the
                    // callback shuts the service down.
                    case "exit":
                        {
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            this.onClose?.Invoke();
                            break;
                        }
                    // Ownership defaults to 0 and both trace values to null when the message has
                    // no data or the payload fails to parse, and the connect still runs. Example:
                    // DeviceOwnership 2 gives DeviceConnectModel(2, id, source) with a 180_000 ms
                    // (3 min) timeout, and the reply is Success or Failure from the controller's
                    // result.
                    case "connect":
                        {
                            int deviceOwnership = 0;
                            string correlationId = null;
                            string traceSource = null;

                            if (message.HasData)
                            {
                                try
                                {
                                    var connectArguments = message.GetData<ConnectArguments>();
                                    if (connectArguments != null)
                                    {
                                        deviceOwnership = connectArguments.DeviceOwnership;
                                        traceSource = connectArguments.TraceSource;
                                        correlationId = connectArguments.TraceCorrelationId;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogError(nameof(CommunicationService), $"{nameof(OnChannelMessageReceived)}(Actions.Connect)", ex);
                                }
                            }
                            else
                            {
                                Logger.LogWarning(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"message.HasData is false. message: {message}");
                            }

                            var connectModel = new DeviceConnectModel(deviceOwnership, correlationId, traceSource);
                            var success = await this.deviceController.Connect(connectModel, 180_000).SuppressContextFlow();
                            resp.SetData(new ActionStatus { Status = success ? StatusResults.Success : StatusResults.Failure });
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Sending Connect response: {resp}");
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            break;
                        }
                    case "status":
                        {
                            // Reports enrollment state as Success or Failure; it does not signal
                            // an error.
                            resp.SetData(new ActionStatus { Status = this.deviceController.IsEnrolled ? StatusResults.Success : StatusResults.Failure });
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Sending Status response: {resp}");
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            break;
                        }
                    // This case and the tool and display queries below send the controller's
                    // result as the payload and log the response after sending it.
                    case "device.masterdata":
                        {
                            var data = this.deviceController.GetMasterData();
                            resp.SetData(data);
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_MasterData : {resp}");
                            break;
                        }
                    case "device.loadtool":
                        {
                            var data = this.deviceController.LoadTools();
                            resp.SetData(data);
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_LoadTools : {resp}");
                            break;
                        }
                    // Unlike connect, this uses the stored DeviceOwnership with no trace values,
                    // ignores the controller's result and always replies Success.
                    case "device.connect":
                        {
                            var id = this.persistentDataContainer.GetValue<int>("DeviceOwnership");
                            var connectModel = new DeviceConnectModel(id, default, default);

                            await this.deviceController.Connect(connectModel, 180_000).SuppressContextFlow();
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_Connect : {resp}");
                            break;
                        }
                    case "rc.getdisplays":
                        {
                            var data = this.deviceController.GetDisplays();
                            resp.SetData(data);
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_GetDisplays : {resp}");
                            break;
                        }
                    case "rc.activedisplayid":
                        {
                            var data = this.deviceController.GetActiveDisplay();
                            resp.SetData(data);
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_GetActiveDisplayId : {resp}");
                            break;
                        }
                    // The payload must parse to a Tool. A null payload throws into the outer
                    // catch, and no reply is sent.
                    case "tool.disconnect":
                        {
                            await this.deviceController.DisconnectAsync(message.GetData<VeltaLio.Application.Communication.Models.Tool>().ToolId).SuppressContextFlow();
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            break;
                        }
                    // Pause and resume take the display Id from the payload and reply Success once
                    // the controller call returns.
                    case "device.pause":
                        {
                            this.deviceController.Pause(message.GetData<VeltaLio.Application.Communication.Models.Display>().Id);
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_Pause : {resp}");
                            break;
                        }
                    case "device.resume":
                        {
                            this.deviceController.Resume(message.GetData<VeltaLio.Application.Communication.Models.Display>().Id);
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"UI_Resume : {resp}");
                            break;
                        }
                    // Forwards the consent answer to the controller and sends no reply.
                    case "view.elevatefeature.userconsent":
                        {
                            var resData = message.GetData<ElevateFeatureUserConsent>();
                            this.deviceController.ElevateFeatureResponse(resData.ElevateType, resData.Response);
                            break;
                        }
                    // Sets a process-wide flag and sends no reply.
                    case "view.ui.iunderstand":
                        {
                            AuthProperties.HasPrivacyPolicyShown = true;
                        }
                        break;
                    // A missing payload stores null as the PIN; no reply is sent.
                    case "view.pinprompt":
                        {
                            AuthProperties.PIN = message.GetData<VeltaLio.Application.Communication.Models.Tool>()?.Pin;
                            break;
                        }
                    // Sets process-wide proxy credentials and replies Failure only when the
                    // payload is absent.
                    case "view.ui.proxy":
                        {
                            var proxy = message.GetData<ProxyCredential>();
                            if (proxy != null)
                            {
                                VeltaLio.Net.Proxy.SetWebProxyCredentials(proxy.UserName, proxy.Password);
                                resp.SetData(new ActionStatus { Status = StatusResults.Success });
                            }
                            else
                            {
                                resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                            }
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            break;
                        }
                    // Does nothing if the payload is null, and sends no reply in either case.
                    case "rc.setsecuritynotification":
                        {
                            var data = message.GetData<SecurityNotification>();
                            if (data is null)
                                break;
                            this.deviceController.SendSecurtiyNotificationACL(data.Notification);
                        }
                        break;

                    // Clears with intent id 0, reads no payload and sends no reply.
                    case "rc.clearsecuritynotification":
                        this.deviceController.ClearSecurtiyNotificationACL(intentId: 0);
                        break;

                    // Registering and unregistering the UI event logger send no reply.
                    case "view.ui.registerauditlogevent":
                        {
                            this.deviceController.RegisterEventLoggerForUI();
                            break;
                        }
                    case "view.ui.unregisterauditlogevent":
                        {
                            this.deviceController.UnRegisterEventLoggerForUI();
                            break;
                        }
                    // Only LogType 1 fills in the audit path. Any other or missing type still gets
                    // a reply, with no data.
                    case "view.ui.getlogsfolder":
                        {
                            var logType = message.GetData<GetLogsFolder>()?.LogType;
                            if (logType == 1)
                            {
                                resp.SetData(new GetLogsFolder { FolderPath = Diagnostics.Audit.EventLogger.AuditFilesPath });
                            }
                            await jClient.SendAsync(resp).SuppressContextFlow();
                        }
                        break;
                    // Replies only for LogType 1; any other type leaves the request unanswered.
                    case "view.ui.getlogfile":
                        {
                            if (message.GetData<GetLogFile>()?.LogType == 1)
                            {
                                string filePath = this.deviceController.GetAuditFileFullPath();
                                resp.SetData(new GetLogFile { FilePath = filePath });
                                await jClient.SendAsync(resp).SuppressContextFlow();
                            }
                        }
                        break;
                    // A null DebugLogEnabledTime is sent as an empty string.
                    case "view.getlogstatus":
                        {
                            var logStatus = new LogStatus
                            {
                                IsDebugEnabled = ClientPolicyInformation.IsDebugEnabled,
                                DebugLogEnabledTime = ClientPolicyInformation.DebugLogEnabledTime ?? string.Empty
                            };
                            resp.SetData(logStatus);
                            await jClient.SendAsync(resp).SuppressContextFlow();
                        }
                        break;
                    // Switches the aplog channel between Debug and Info and stores the state;
                    // disabling also clears the stored time. A missing payload changes nothing,
                    // and no reply is sent either way.
                    case "view.setlogstatus":
                        {
                            var logStatus = message.HasData
                                ? message.GetData<LogStatus>()
                                : null;

                            if (logStatus == null)
                            {
                                break;
                            }

                            LogLevel logLevel = logStatus.IsDebugEnabled
                                ? LogLevel.Debug
                                : LogLevel.Info;
                            Logger.EnableChannel("aplog", logLevel);
                            ClientPolicyInformation.IsDebugEnabled = logStatus.IsDebugEnabled;
                            ClientPolicyInformation.DebugLogEnabledTime = logStatus.IsDebugEnabled
                                ? logStatus.DebugLogEnabledTime
                                : string.Empty;

                            Logger.LogInformation("CommunicationService",
                                methodName: "OnChannelMessageReceived",
                                message: $"Debug logging {(logStatus.IsDebugEnabled ? "enabled" : "disabled")}");
                        }
                        break;

                    // A Success payload starts self-uninstall, and anything else only logs the
                    // decline. A missing payload throws into the outer catch. No reply is sent.
                    case "view.showuninstallconsent":
                        {
                            ActionStatus status = message.GetData<ActionStatus>();
                            if (status.Status == StatusResults.Success)
                            {
                                this.deviceController.SelfAppUninstall();
                                break;
                            }

                            Logger.LogInformation(
                                typeof(CommunicationService).Name,
                                nameof(OnChannelMessageReceived),
                                "Uninstall declined by user");
                        }
                        break;
                    // Replies Success after asking the controller to show the UI.
                    case "launchui":
                        {
                            this.deviceController.ShowInteractiveUI();
                            resp.SetData(new ActionStatus { Status = StatusResults.Success });
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"LaunchUI : {resp}");
                            break;
                        }
                    // Only channels tagged root at EMM_SERVICE bind may enroll; others get
                    // Failure. On success the reply carries the enrollment state after
                    // registration and is sent before the device-info update, so the peer does not
                    // wait for that update.
                    case "device.enroll":
                    case "register":
                        {
                            if (jClient.GetTag<string>() != "root")
                            {
                                resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                                Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel:{jClient.GetHashCode()}, Tag:{jClient.GetTag<string>()}");
                                await jClient.SendAsync(resp).SuppressContextFlow();
                                break;
                            }
                            else
                            {
                                this.channelDataContainer?.Lazy();
                                var regInfo = message.GetData<RegistrationInfo>();
                                Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Registering with RegistrationInfo: {regInfo}");
                                await this.deviceController.RegisterAsync(regInfo).SuppressContextFlow();
                                // Settings are saved after registration whether or not it enrolled
                                // the device.
                                persistentDataContainer.Save();
                                var enrollmentInfo = this.deviceController.EnrollmentInfo;
                                resp.SetData(new ActionStatus { Status = enrollmentInfo.IsEnrolled ? StatusResults.Success : StatusResults.Failure });
                                await jClient.SendAsync(resp).SuppressContextFlow();
                                if (enrollmentInfo.IsEnrolled)
                                {
                                    await this.deviceController.CheckUpdateDeviceInfoAsync().SuppressContextFlow();
                                }
                            }
                            break;
                        }
                    // When the controller returns null enrollment info, a Failure status is sent
                    // instead.
                    case "enrollmentinfo":
                        {
                            var enrollmentInfo = this.deviceController.GetEnrollmentInfo();
                            if (enrollmentInfo == null)
                            {
                                resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                            }
                            else
                            {
                                resp.SetData(enrollmentInfo);
                            }

                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"EnrollmentInfo : {resp}");
                        }
                        break;
                    // Same root-tag rule as enroll. The store is saved before the reply is sent,
                    // so the peer hears back only after the save.
                    case "device.unenroll":
                    case "unregister":
                        {
                            if (jClient.GetTag<string>() != "root")
                            {
                                resp.SetData(new ActionStatus { Status = StatusResults.Failure });
                                Logger.LogCritical(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel:{jClient.GetHashCode()}, Tag:{jClient.GetTag<string>()}");
                                await jClient.SendAsync(resp).SuppressContextFlow();
                                break;
                            }
                            this.channelDataContainer?.Lazy();
                            var success = await this.deviceController.UnregisterAsync().SuppressContextFlow();
                            resp.SetData(new ActionStatus { Status = success ? StatusResults.Success : StatusResults.Failure });
                            persistentDataContainer.Save();
                            await jClient.SendAsync(resp).SuppressContextFlow();
                            Logger.LogVerbose(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"{message.Action} : {resp}");
                            break;
                        }
                    // Forwards the chat message to the controller and sends no reply.
                    case "view.ui.chat":
                        {
                            var msg = message.GetData<VeltaLio.Application.Communication.Messages.Message>();
                            await this.deviceController.SendChatAsync(msg).SuppressContextFlow();
                        }
                        break;
                    // The locale is null if the payload is absent. The controller's status is
                    // wrapped in a StatusInfo for the reply.
                    case "view.ui.getlatestlocalepolicies":
                        {
                            string locale = message.GetData<LocaleInfo>()?.Locale;
                            resp.SetData(new StatusInfo { Status = await this.deviceController.GetLatestLocalePoliciesAsync(locale).SuppressContextFlow() });
                            await jClient.SendAsync(resp).SuppressContextFlow();
                        }
                        break;
                    // Null clipboard payloads are ignored, and no reply is sent in either case.
                    case "view.clipboarddata":
                        {
                            var data = message.GetData<ClipboardData>();
                            if (data != null)
                            {
                                await this.deviceController.SendClipboardData(data).SuppressContextFlow();
                            }
                        }
                        break;
                }

                // Logs the response object even for actions that never sent it.
                Logger.LogInformation(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"Channel: {sender.GetHashCode()}, JMessage: {DescribeForLog(message)}, Response {resp}");
            }
            catch (Exception ex)
            {
                // Logs any failure from parsing, the controller or a send. The channel is neither
                // disposed nor removed here.
                Logger.LogError(nameof(CommunicationService), nameof(OnChannelMessageReceived), $"OnChannelMessageReceived Channel: {sender.GetHashCode()}, Exception: {ex}");
            }
        }
    }
}
