/*
 * Runs the device end of a session over a signal link and manages one sub-session per requested
 * tool module. The outer class builds the signal link from the session handle URI and sends an
 * AUTH request on it. It moves through IDLE, SETUP, OPEN and CLEANUP, using a setup timer and a
 * cleanup timer, and dispatches each incoming signal by its code. A TOOL_SVC_REQ creates a nested
 * manager, keyed by module id, which authenticates the tool and ACKs the request. The tool's data
 * then travels either inside BoS signal messages or over a bearer link of its own, which is
 * authenticated and retried. Outgoing requests wait in a buffer keyed by sequence number so that
 * ACKs and NAKs can be matched, and suspend and release events tell every manager to tear down its
 * link.
 */
using VeltaLio.Auth;
using VeltaLio.Auth.SecurityDescriptor;
using VeltaLio.Configuration;
using VeltaLio.Configuration.Troubleshooting;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.Messages.GetMessage;
using VeltaLio.Tools.ProtocolStack.LinkLayer;
using VeltaLio.Tools.Reachability;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceMode = VeltaLio.Auth.DeviceMode;

namespace VeltaLio.Tools.ProtocolStack
{
    /// <summary>
    /// One instance serves one session handle and owns the single signal link. Every tool manager
    /// sends through this class's SendSignalAsync or RelaySignalAsync, so the state field gates all
    /// outgoing tool traffic: nothing leaves unless the session is OPEN.
    /// </summary>
    public class ApListener : IApListener, IDisposable
    {
        /// <summary>
        /// There is one manager per tool module id. It owns the IClientTool made by
        /// ClientToolFactory, an optional bearer link, and a two-slot buffer of request signals
        /// from which later ACKs and NAKs are built. It subscribes to the listener's suspend and
        /// release events for as long as it is attached.
        /// </summary>
        private class ClientToolManager : IClientToolManager, IDisposable
        {
            /// <summary>
            /// Tracks the bearer-link handshake. The state becomes Sent once the AUTH request is
            /// out. While it is Sent, the next bearer data is parsed as the handshake reply and is
            /// not handed to the tool. After that it is Received, and bearer data flows to the
            /// tool.
            /// </summary>
            private enum AuthStatus
            {
                None,
                Sent,
                Received
            }
            /// <summary>
            /// Set to null by Dispose. After that, both send helpers return false without sending.
            /// </summary>
            private ApListener apListener;
            /// <summary>
            /// Stays null in BoS mode and after TerminateBearerLink. It is replaced on every
            /// activation attempt.
            /// </summary>
            private LinkLayerInstance bearerLink;
            /// <summary>
            /// Slot 0 holds the current tool request, authentication request or disconnect request.
            /// Slot 1 holds a RECONNECT request. Responses to the remote side are built from these
            /// stored messages, so each one must be stored before any code that answers it runs.
            /// </summary>
            private readonly ConcurrentDictionary<ushort, SignalMessage> bufferedSignalMsg;
            private IClientTool tool;
            /// <summary>
            /// Turns raw bearer bytes into a BearerMessage for the tool. The same processor is used
            /// both for BoS payloads from the signal link and for data from the bearer link. It
            /// stays null when the factory yields no tool.
            /// </summary>
            private readonly IBearerMessageProcessor bearerMsgProcessor;

            public bool IsInitialized { get; private set; }

            /// <summary>
            /// Becomes true only after the buffered request has been ACKed and OnLinkUp has run. It
            /// gates SendAsync and both bearer-link loss handlers, and is cleared by
            /// TerminateBearerLink (when a bearer link existed) and by Dispose.
            /// </summary>
            private bool isActive;
            private AuthStatus authStatus;
            /// <summary>
            /// Holds the sequence number of the bearer-link AUTH request. The reply's
            /// RefSequenceNumber is compared with it, but a mismatch is only logged.
            /// </summary>
            private ushort authSeqNo;
            /// <summary>
            /// Counts retries after bearer activation errors and is reset to 0 by a successful
            /// handshake ACK. Trace: failures at 0, 1 and 2 each add one and retry, and a failure
            /// at 3 sends the NAK, so there are four activation attempts in all.
            /// </summary>
            private int linkActivateAttempt;
            /// <summary>
            /// When true, tool data rides in BoS signal messages on the session's signal link. When
            /// false, it uses the separate bearer link.
            /// </summary>
            private bool isBoS;
            /// <summary>
            /// The URI from which the bearer link is opened. It defaults to the session handle and
            /// is replaced by a URI parameter in the request.
            /// </summary>
            private string bearerHandle;
            private const string supportedTools = "SupportedTools";
            private const string supportedAuthModes = "SupportedAuthModes";
            private const string supportedReachability = "SupportedReachability";
            private const string features = "Features";

            /// <summary>
            /// Event subscription comes first, so suspend and release reach this manager from the
            /// moment it exists. If CreateTool yields null, the null-conditional call leaves
            /// bearerMsgProcessor null as well.
            /// </summary>
            public ClientToolManager(ApListener apListener, ushort modleId)
            {
                this.apListener = apListener;
                this.apListener.SessionSuspended += apListener_SessionSuspended;
                this.apListener.SessionReleased += apListener_SessionReleased;
                ModuleId = modleId;
                bufferedSignalMsg = new ConcurrentDictionary<ushort, SignalMessage>();

                tool = ClientToolFactory.CreateTool(this);
                bearerMsgProcessor = tool?.CreateBearerMessageProcessor();
            }

            public ushort ModuleId { get; private set; }
            public ushort DeviceMode { get; private set; }
            public ushort RemoteModuleId { get; private set; }
            public string SessionHandle => apListener.SessionHandle;
            /// <summary>
            /// Set by StartToolAsync before authentication begins.
            /// </summary>
            public bool IsTSRAuthentication { get; internal set; }

            /// <summary>
            /// Starts authentication for a tool request. The request goes into slot 0, because both
            /// the success path and the failure NAK are built from slot 0. ORIGINMODID becomes
            /// RemoteModuleId, which addresses the challenge and notification ALERTs, so the
            /// request must carry ORIGINMODID as a UINT_16 parameter.
            /// </summary>
            internal async Task<AuthenticationResponseCode> AuthenticateAsync(SignalMessage signalMsg, ushort deviceMode)
            {
                // TryAdd never replaces an existing key, so an earlier request in slot 0 is
                // removed first. Without this, the new request would be dropped and responses
                // would answer the old one.
                if (bufferedSignalMsg.ContainsKey(0))
                {
                    bufferedSignalMsg.TryRemove(0, out SignalMessage _);
                }

                bufferedSignalMsg.TryAdd(0, signalMsg);
                var originModId = (SignalMessage.SignalParameter<UINT_16>)signalMsg.GetParameter("ORIGINMODID");
                RemoteModuleId = originModId.Value.Data;
                DeviceMode = deviceMode;
                Logger.Log($"ApListener.AuthenticateAsync ConnectionMode: {DeviceMode}", "DEBUG");
                // The first round asks the authenticator with no credentials. If the result is
                // NotAuthenticated, a challenge goes out, and the answer arrives later as an AUTH
                // signal.
                return await ExecuteAuthenticationSequenceAsync(null).SuppressContextFlow();
            }


            /// <summary>
            /// Sends the authenticator's challenge as an ALERT to the module that sent the tool
            /// request. The ALERT carries three parameters: the message class reference, the
            /// payload encoding and the serialized payload. SendSignalAsync stamps the tool's own
            /// module id as Source and sends only while the session is OPEN.
            /// </summary>
            private async Task SendAuthNeededAsync(AuthenticationResponse authResponse)
            {
                var nak = new SignalMessage
                {
                    SignalCode = SignalCode.ALERT,
                    Destination = this.RemoteModuleId,
                    Source = this.ModuleId
                };

                var param1 = new SignalMessage.SignalParameter<STRING_UNICODE>();
                param1.Name = "AUTHENTICATE";
                param1.Value.Data = authResponse.AuthMessage.MessageClassRef;
                nak.AddParameter<STRING_UNICODE>(param1);

                var param2 = new SignalMessage.SignalParameter<STRING_UNICODE>();
                param2.Name = "PAYLOADENCODING";
                param2.Value.Data = authResponse.MessageEncoding.Encoding;
                nak.AddParameter<STRING_UNICODE>(param2);

                var param3 = new SignalMessage.SignalParameter<ARRAY_RAWBYTE>();
                param3.Name = "PAYLOAD";
                param3.Value.Data = authResponse.SerializeMessage();
                nak.AddParameter<ARRAY_RAWBYTE>(param3);

                await this.SendSignalAsync(nak).SuppressContextFlow();
            }

            /// <summary>
            /// Returns the authenticator's code without changing it. NotAuthenticated triggers a
            /// challenge ALERT, and Forbidden triggers a NAK on the buffered request. Any other
            /// code, success included, only returns, so the caller must act on success itself.
            /// </summary>
            private async Task<AuthenticationResponseCode> ExecuteAuthenticationSequenceAsync(AuthenticationRequest request)
            {
                var signalMessage = bufferedSignalMsg[0];

                // The notification method is passed as a callback, so the authenticator can push
                // user notification types to the remote side while it works.
                var authResponse = await Authenticator.Instance.AuthenticateAsync(this.SessionHandle, this.ModuleId, this.DeviceMode, null,
                    SendNotificationTypeAlert).SuppressContextFlow();

                if (authResponse.ResponseCode == AuthenticationResponseCode.NotAuthenticated)
                {
                    await SendAuthNeededAsync(authResponse).SuppressContextFlow();
                }
                else if (authResponse.ResponseCode == AuthenticationResponseCode.Forbidden)
                {
                    await Send_TSR_NAK_OnAuthFailure(AuthenticationResponseCode.Forbidden).SuppressContextFlow();
                }

                return authResponse.ResponseCode;
            }

            /// <summary>
            /// Handles the AUTH reply to a challenge and returns true only on success;
            /// OnSignalMessageReceived relies on this to raise ToolCreated. A reply without
            /// AUTHENTICATE gets two NAKs: one on the reply naming the missing parameter, and one
            /// on the buffered tool request carrying the NotAuthenticated code.
            /// </summary>
            public async Task<bool> ProcessAuthResponseAsync(SignalMessage signalMsg)
            {
                if (!signalMsg.ContainsParameter("AUTHENTICATE"))
                {
                    await Send_NAK_OnInsufficientAuthParameter(signalMsg).SuppressContextFlow();
                    await Send_TSR_NAK_OnAuthFailure(AuthenticationResponseCode.NotAuthenticated).SuppressContextFlow();
                    return false;
                }

                var msgClassRef = signalMsg.GetParameter<STRING_UNICODE>("AUTHENTICATE");
                var encoding = signalMsg.GetParameter<STRING_UNICODE>("PAYLOADENCODING");
                var payload = signalMsg.GetParameter<ARRAY_RAWBYTE>("PAYLOAD");
                // Rebuilds the credentials from the three parameters the challenge ALERT carried:
                // the class reference, the encoding and the payload bytes.
                var request = new AuthenticationRequest((string)msgClassRef.Value, (string)encoding.Value, (byte[])payload.Value);
                var authResponse = await Authenticator.Instance.AuthenticateAsync(SessionHandle, ModuleId, DeviceMode, request,
                    SendNotificationTypeAlert).SuppressContextFlow();

                // On success, the AUTH reply is ACKed first. The manager is then initialized from
                // slot 0, which is the original tool request, so its URI and BearerLinkRequired
                // parameters decide the link mode.
                if (authResponse.ResponseCode == AuthenticationResponseCode.AuthenticationSuccess)
                {
                    var signalResponse = SignalMessage.CreateResponseFrom(signalMsg);
                    signalResponse.SignalCode = SignalCode.ACK;
                    await this.RelaySignalAsync(signalResponse).SuppressContextFlow();

                    var msgSignal = bufferedSignalMsg[0];
                    await InitializeAsync(msgSignal).SuppressContextFlow();

                    return true;
                }

                // A repeated NotAuthenticated sends a fresh challenge. The exchange repeats until
                // success or Forbidden.
                if (authResponse.ResponseCode == AuthenticationResponseCode.NotAuthenticated)
                {
                    await SendAuthNeededAsync(authResponse).SuppressContextFlow();
                }
                else if (authResponse.ResponseCode == AuthenticationResponseCode.Forbidden)
                {
                    var signalResponse = SignalMessage.CreateResponseFrom(signalMsg);
                    signalResponse.SignalCode = SignalCode.NAK;
                    var param1 = new SignalMessage.SignalParameter<STRING_ASCII>();
                    param1.Name = "INSUFFICIENTPARAMS";
                    param1.Value.Data = "AUTHENTICATE";
                    signalResponse.AddParameter(param1);
                    await this.RelaySignalAsync(signalResponse).SuppressContextFlow();

                    await Send_TSR_NAK_OnAuthFailure(AuthenticationResponseCode.Forbidden).SuppressContextFlow();
                }

                return false;
            }

            /// <summary>
            /// This is the authenticator's callback. It sends the notification type as an INT_32
            /// ALERT from this tool to the remote module, and its caller does not wait for the send
            /// to finish.
            /// </summary>
            private async void SendNotificationTypeAlert(UserNotificationType userNotificationType)
            {
                Logger.LogInformation(nameof(ClientToolManager), nameof(SendNotificationTypeAlert), $"UserNotificationType: {userNotificationType}");

                var signalMsg = new SignalMessage();
                signalMsg.SignalCode = SignalCode.ALERT;
                signalMsg.Source = ModuleId;
                signalMsg.Destination = RemoteModuleId;
                signalMsg.AddParameter(new SignalMessage.SignalParameter<INT_32>("USERNOTIFICATIONTYPE", (int)userNotificationType));

                await SendSignalAsync(signalMsg).SuppressContextFlow();
            }

            /// <summary>
            /// Answers the tool request in slot 0 with a NAK that echoes all of its parameters and
            /// adds AUTHENTICATE carrying the numeric response code. Slot 0 must be filled, because
            /// the ConcurrentDictionary indexer throws KeyNotFoundException for a missing key.
            /// Relaying sets Source to the device connector.
            /// </summary>
            private async Task Send_TSR_NAK_OnAuthFailure(AuthenticationResponseCode responseCode)
            {
                var msgSignal = bufferedSignalMsg[0];
                var signalResponse = SignalMessage.CreateResponseFrom(msgSignal);
                signalResponse.SignalCode = SignalCode.NAK;
                signalResponse.CopyParametersFrom(msgSignal);
                var param = new SignalMessage.SignalParameter<UINT_16>();
                param.Name = "AUTHENTICATE";
                param.Value.Data = (ushort)responseCode;
                signalResponse.AddParameter(param);
                await this.RelaySignalAsync(signalResponse).SuppressContextFlow();
            }


            /// <summary>
            /// NAKs an AUTH reply that lacks credentials. The NAK echoes the reply's parameters and
            /// names AUTHENTICATE as the missing one.
            /// </summary>
            private async Task Send_NAK_OnInsufficientAuthParameter(SignalMessage signalMessage)
            {
                var signalResponse = SignalMessage.CreateResponseFrom(signalMessage);
                signalResponse.SignalCode = SignalCode.NAK;
                signalResponse.CopyParametersFrom(signalMessage);
                var param2 = new SignalMessage.SignalParameter<STRING_ASCII>();
                param2.Name = "INSUFFICIENTPARAMS";
                param2.Value.Data = "AUTHENTICATE";
                signalResponse.AddParameter(param2);
                await RelaySignalAsync(signalResponse).SuppressContextFlow();
            }

            /// <summary>
            /// Handles RECONNECT and always takes the bearer-link path, even when the request has
            /// no URI. In that case the bearer handle stays on the session handle. The request goes
            /// into slot 1, so OnActivatedAsync can ACK it once the new link is up.
            /// </summary>
            public async Task ReinitializeAsync(SignalMessage signalMsg)
            {
                Logger.LogInformation(nameof(ClientToolManager), nameof(ReinitializeAsync), $"{signalMsg}");
                bearerHandle = this.SessionHandle;
                if (signalMsg.ContainsParameter("URI"))
                {
                    bearerHandle = ((SignalMessage.SignalParameter<STRING_ASCII>)signalMsg.GetParameter("URI")).Value.Data;
                    Logger.LogInformation(nameof(ClientToolManager), nameof(ReinitializeAsync), "URI: " + bearerHandle);
                    signalMsg.AddParameter(new SignalMessage.SignalParameter<UINT_8>("BearerLinkRequired", 1));
                }
                if (bufferedSignalMsg.ContainsKey(1))
                {
                    bufferedSignalMsg.TryRemove(1, out SignalMessage _);
                }
                bufferedSignalMsg.TryAdd(1, signalMsg);

                await this.InitializeAsync(false).SuppressContextFlow();
            }

            /// <summary>
            /// Stores the request in slot 0, chooses the bearer handle, then picks the mode. A
            /// BearerLinkRequired value of 1 opens a separate bearer link, and any other value
            /// selects BoS and ACKs at once. For example, 0 gives isBoS true and an immediate ACK,
            /// while 1 gives isBoS false and starts link activation.
            /// </summary>
            public async Task InitializeAsync(SignalMessage signalMsg)
            {
                Logger.LogInformation(nameof(ClientToolManager), nameof(InitializeAsync), $"{signalMsg}");

                if (this.bufferedSignalMsg.ContainsKey(0))
                {
                    bufferedSignalMsg.TryRemove(0, out SignalMessage _);
                }
                bufferedSignalMsg.TryAdd(0, signalMsg);

                bearerHandle = this.SessionHandle;
                if (signalMsg.ContainsParameter("URI"))
                {
                    var uri = signalMsg.GetParameter("URI") as SignalMessage.SignalParameter<STRING_ASCII>;
                    Logger.LogInformation(nameof(ClientToolManager), nameof(InitializeAsync), $"URI: {uri?.Value.Data}, ModuleId: {ModuleId:X}");
                    // A URI parameter that is not STRING_ASCII becomes null through the as-cast,
                    // so the session handle is kept.
                    bearerHandle = uri?.Value.Data ?? this.SessionHandle;
                }

                var setSeparateBearerLink = signalMsg.GetParameter("BearerLinkRequired") as SignalMessage.SignalParameter<UINT_8>;
                await this.InitializeAsync(setSeparateBearerLink.Value.Data != 1).SuppressContextFlow();
            }

            /// <summary>
            /// IsInitialized turns true once either path returns. On the bearer path that only
            /// means activation has started, yet GetConnectedTools already lists the tool.
            /// </summary>
            private async Task InitializeAsync(bool isBoS)
            {
                Logger.LogInformation(nameof(ClientToolManager), nameof(InitializeAsync), $"isBoS: {isBoS}");
                this.isBoS = isBoS;
                if (this.isBoS)
                {
                    await OnActivatedAsync().SuppressContextFlow();
                }
                else
                {
                    await InitializeBearerLinkAsync().SuppressContextFlow();
                }
                IsInitialized = true;

                Logger.Log("ApListener.ToolSvcConnector.InitializeAsync Returns", "DEBUG");
            }

            /// <summary>
            /// Completes link-up by ACKing the buffered request with this tool's MODULEID. A tool
            /// request in slot 0 is preferred and is relayed with the device connector as Source. A
            /// RECONNECT in slot 1 is sent with the tool's id as Source. Removing the slot means a
            /// later activation cannot ACK the same request twice.
            /// </summary>
            private async Task OnActivatedAsync()
            {
                Logger.Log("ApListener.ToolSvcConnector.OnActivatedAsync Called", "DEBUG");
                try
                {
                    if (bufferedSignalMsg.TryRemove(0, out SignalMessage msgSignal))
                    {
                        Logger.LogInformation(nameof(ClientToolManager), nameof(OnActivatedAsync), $"TSR {ModuleId.ToString("X")}, SM: {msgSignal}");
                        var signalResponse = SignalMessage.CreateResponseFrom(msgSignal);
                        signalResponse.SignalCode = SignalCode.ACK;
                        var module = new SignalMessage.SignalParameter<UINT_16>
                        {
                            Name = "MODULEID",
                            Value = {Data = ModuleId}
                        };
                        signalResponse.AddParameter(module);
                        await RelaySignalAsync(signalResponse).SuppressContextFlow();
                        isActive = true;
                        tool.OnLinkUp();
                    }
                    else if (bufferedSignalMsg.TryRemove(1, out SignalMessage msgSignalReconnect))
                    {
                        Logger.LogInformation(nameof(ClientToolManager), nameof(OnActivatedAsync), $"RECONNECT {ModuleId:X}, SM: {msgSignalReconnect}");
                        var signalResponse = SignalMessage.CreateResponseFrom(msgSignalReconnect);
                        signalResponse.SignalCode = SignalCode.ACK;
                        var module = new SignalMessage.SignalParameter<UINT_16>
                        {
                            Name = "MODULEID",
                            Value = { Data = ModuleId }
                        };
                        signalResponse.AddParameter(module);
                        await SendSignalAsync(signalResponse).SuppressContextFlow();
                        isActive = true;
                        tool.OnLinkUp();
                    }
                    else
                    {
                        // Reached when activation completes with neither slot filled. In that case
                        // isActive stays false and the tool is never told the link is up.
                        Logger.LogError(nameof(ClientToolManager), nameof(OnActivatedAsync), "Buffered TSR OR RECONNECT Signal Not Found!");
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("ApListener.ToolSvcConnector", "OnActivatedAsync", e);
                }

                Logger.Log("ApListener.ToolSvcConnector.OnActivatedAsync Returns", "DEBUG");
            }

            /// <summary>
            /// Handles a disconnect request. The request is stored in slot 0 so OnTerminatedAsync
            /// can ACK it. The tool is closed first, then the bearer link is torn down with closing
            /// set, so OnLinkDown is not raised on top of OnClose.
            /// </summary>
            public async Task TerminateAsync(SignalMessage signalMsg)
            {
                try
                {
                    Logger.Log("ApListener.ToolSvcConnector.TerminateLink Called", "DEBUG");

                    if (this.bufferedSignalMsg.ContainsKey(0))
                    {
                        bufferedSignalMsg.TryRemove(0, out SignalMessage _);
                    }

                    this.bufferedSignalMsg.TryAdd(0, signalMsg);
                    tool.OnClose();

                    this.TerminateBearerLink(closing: true);
                    await this.OnTerminatedAsync().SuppressContextFlow();
                }
                catch (Exception e)
                {
                    Logger.Log("ApListener.ToolSvcConnector.TerminateLink: " + e, null);
                }
                finally
                {
                    Logger.Log("ApListener.ToolSvcConnector.TerminateLink Returns", null);
                }
            }

            /// <summary>
            /// ACKs the disconnect request held in slot 0 with this tool's MODULEID, relayed with
            /// the device connector as Source.
            /// </summary>
            private async Task OnTerminatedAsync()
            {
                if (this.bufferedSignalMsg.ContainsKey(0))
                {
                    var signalResponse = SignalMessage.CreateResponseFrom(this.bufferedSignalMsg[0]);
                    signalResponse.SignalCode = SignalCode.ACK;
                    var module = new SignalMessage.SignalParameter<UINT_16>
                    {
                        Name = "MODULEID",
                        Value = { Data = ModuleId }
                    };
                    signalResponse.AddParameter(module);
                    await this.RelaySignalAsync(signalResponse).SuppressContextFlow();
                }
            }

            /// <summary>
            /// Receives the signals routed to this tool. A BoS payload goes to the message
            /// processor. An AUTH reply is processed without being awaited, and a continuation
            /// raises ToolCreated through the listener when it succeeds. RECONNECT rebuilds the
            /// bearer link, and any other code is only logged.
            /// </summary>
            public async void OnSignalMessageReceived(SignalMessage signalMsg)
            {
                switch (signalMsg.SignalCode)
                {
                    case SignalCode.BoS:
                        var bosParam = signalMsg.GetParameter("BOS") as SignalMessage.SignalParameter<ARRAY_BYTE>;
                        OnBearerDataReceived(bosParam.Value.Data);
                        break;
                    case SignalCode.AUTH:
                        ProcessAuthResponseAsync(signalMsg).ContinueWith(s =>
                        {
                            if (s.Result) apListener.NotifyToolCreated(ModuleId);
                        });
                        break;
                    case SignalCode.RECONNECT:
                        await ReinitializeAsync(signalMsg).SuppressContextFlow();
                        break;

                    default:
                        Logger.LogError(nameof(ClientToolManager), nameof(OnSignalMessageReceived), $"{signalMsg}");
                        break;
                }
            }

            /// <summary>
            /// Stamps this tool's module id as Source before handing the message to the listener.
            /// This makes the remote side see the tool as sender, unlike RelaySignalAsync, where
            /// the listener replaces Source with the device connector.
            /// </summary>
            private async Task<bool> SendSignalAsync(SignalMessage msg)
            {
                msg.Source = ModuleId;
                return this.apListener != null && await this.apListener.SendSignalAsync(msg).SuppressContextFlow();
            }

            private async Task<bool> RelaySignalAsync(SignalMessage msg)
            {
                return this.apListener != null && await this.apListener.RelaySignalAsync(msg).SuppressContextFlow();
            }

            /// <summary>
            /// Replaces any current bearer link with a new one for bearerHandle. The host and port
            /// come from the handle parsed as a URI. The transport comes from the scheme, matched
            /// case-insensitively: "tcp" gives TCP, and a scheme with no enum member leaves the TCP
            /// default. A bad URI or a throwing activation counts as an activation error and goes
            /// into the retry count.
            /// </summary>
            private async Task InitializeBearerLinkAsync()
            {
                try
                {
                    Logger.LogInformation(nameof(ClientToolManager), nameof(InitializeBearerLinkAsync), $"ModuleId: {ModuleId:X}, isActive: {isActive}, BearerHandle: {bearerHandle}");

                    // The old link is torn down first, so its callbacks stop reaching this manager
                    // before the new link's handlers are attached.
                    this.TerminateBearerLink();
                    bearerLink = new LinkLayerInstance(bearerHandle);
                    bearerLink.OnLinkActivated += bearerLink_OnLinkActivated;
                    bearerLink.OnDataReceived += bearerLink_OnDataReceived;
                    bearerLink.OnLinkActivationFailed += bearerLink_OnLinkActivationFailed;
                    bearerLink.OnLinkDeactivated += bearerLink_OnLinkDeactivated;
                    bearerLink.OnLinkInactivityTimeout += bearerLink_OnLinkInactivityTimeout;

                    var handle = bearerHandle;
                    var uri = new Uri(handle);
                    var address = uri.Host;
                    var port = uri.Port;
                    var scheme = uri.Scheme;
                    // The whole handle string, not just the host, is passed to ActivateLink.
                    var host = handle;
                    var config = new RawTransportChannelConfig
                    {
                        RemoteEndpoint = { Address = address, Port = port },
                        transportChannelInUse = enumTransportChannel.TCP
                    };

                    try
                    {
                        // Attempt to set the transport channel
                        config.transportChannelInUse = (enumTransportChannel)Enum.Parse(typeof(enumTransportChannel), scheme, true);
                    }
                    catch (Exception e2)
                    {
                        Logger.Log("Tools.AslHub.InitiateBearerLink: " + e2, null);
                    }
                    bearerLink.ActivateLink(config, host);
                }
                catch (Exception e)
                {
                    Logger.LogError(nameof(ClientToolManager), nameof(InitializeBearerLinkAsync), e);
                    await OnLinkActivationErrorAsync(e.Message).SuppressContextFlow();
                }
                finally
                {
                    Logger.Log("Tools.AslHub.InitiateBearerLink Returns", null);
                }
            }

            /// <summary>
            /// Handlers are detached before DeactivateLink, so any deactivation callback the link
            /// raises no longer reaches this manager. Otherwise that callback would recurse into
            /// here and send a link-state ALERT. The isActive flag and OnLinkDown change only when
            /// a bearer link existed, so BoS mode stays active through this call.
            /// </summary>
            private void TerminateBearerLink(bool closing = false)
            {
                try
                {
                    Logger.LogInformation(nameof(ClientToolManager), nameof(TerminateBearerLink), $"ModuleId: {ModuleId.ToString("X")}, closing: {closing}, isActive:{isActive}");

                    if (bearerLink != null)
                    {
                        bearerLink.OnLinkActivated -= bearerLink_OnLinkActivated;
                        bearerLink.OnDataReceived -= bearerLink_OnDataReceived;
                        bearerLink.OnLinkActivationFailed -= bearerLink_OnLinkActivationFailed;
                        bearerLink.OnLinkDeactivated -= bearerLink_OnLinkDeactivated;
                        bearerLink.OnLinkInactivityTimeout -= bearerLink_OnLinkInactivityTimeout;

                        bearerLink.DeactivateLink();
                        bearerLink.Dispose();
                        bearerLink = null;

                        if (isActive)
                        {
                            isActive = false;
                            // When closing is true (disconnect or session release), OnClose has
                            // been or will be called, so OnLinkDown is skipped.
                            if (!closing) tool.OnLinkDown();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Tools.AslHub.TerminateBearerLink: " + e, null);
                }
                finally
                {
                    Logger.Log("Tools.AslHub.TerminateBearerLink Returns", null);
                }
            }

            /// <summary>
            /// Ignored while inactive. When active, the link is dropped only once the period
            /// reaches 30000 ms: 29999 does nothing and 30000 drops it. After tearing down, an
            /// ALERT with LINKSTATE 7 is sent to destination 0 from this tool.
            /// </summary>
            private async void bearerLink_OnLinkInactivityTimeout(long inactivityPeriodInMilliseconds)
            {
                try
                {
                    Logger.Log("SessionLayerInstance.BearerLinkInactivityTimeoutCallback", null);
                    if (!isActive)
                    {
                        return;
                    }
                    if (inactivityPeriodInMilliseconds >= 30000L)
                    {
                        this.TerminateBearerLink();
                        var signalMsg = new SignalMessage();
                        signalMsg.SignalCode = SignalCode.ALERT;
                        signalMsg.Destination = 0;
                        signalMsg.Source = ModuleId;
                        var param = new SignalMessage.SignalParameter<UINT_16>
                        {
                            Name = "LINKSTATE",
                            Value = { Data = 7 }
                        };
                        signalMsg.AddParameter(param);
                        await SendSignalAsync(signalMsg).SuppressContextFlow();
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("SessionLayerInstance.BearerLinkInactivityTimeoutCallback: " + e, null);
                }
                finally
                {
                    Logger.Log("SessionLayerInstance.BearerLinkInactivityTimeoutCallback Returns", null);
                }
            }

            /// <summary>
            /// Unlike the inactivity case, there is no threshold. Any deactivation while active
            /// tears the link down and sends the same LINKSTATE ALERT. Deactivations during
            /// activation retries, when isActive is still false, are ignored.
            /// </summary>
            private async void bearerLink_OnLinkDeactivated(object callbackobject)
            {
                try
                {
                    Logger.LogInformation(nameof(ClientToolManager), nameof(bearerLink_OnLinkDeactivated), "ModuleId: " + ModuleId.ToString("X"));
                    if (isActive)
                    {
                        this.TerminateBearerLink();
                        var signalMessage = new SignalMessage();
                        signalMessage.SignalCode = SignalCode.ALERT;
                        signalMessage.Destination = 0;
                        signalMessage.Source = ModuleId;
                        var param = new SignalMessage.SignalParameter<UINT_16>
                        {
                            Name = "LINKSTATE",
                            Value = {Data = 7}
                        };
                        signalMessage.AddParameter(param);
                        await SendSignalAsync(signalMessage).SuppressContextFlow();
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("SessionLayerInstance.BearerLinkConnectionTerminatedCallback: " + e, null);
                }
                finally
                {
                    Logger.Log("SessionLayerInstance.BearerLinkConnectionTerminatedCallback Returns", null);
                }
            }

            /// <summary>
            /// An activation failure goes into the same bounded retry path as an exception during
            /// setup.
            /// </summary>
            private async void bearerLink_OnLinkActivationFailed(string errMessage, object callbackobject)
            {
                await OnLinkActivationErrorAsync(errMessage).SuppressContextFlow();
            }

            /// <summary>
            /// While the handshake is pending, the next data is parsed as the server's reply to the
            /// bearer AUTH. A NAK counts as an activation error and is retried. An ACK applies any
            /// keep-alive proposal, resets the retry count and completes activation. Any other code
            /// does nothing more, because the status has already moved to Received and later data
            /// goes to the tool.
            /// </summary>
            private async void bearerLink_OnDataReceived(byte[] data, object callbackobject)
            {
                try
                {
                    Logger.Log("Tools.AslHub.ProcessMessage Called", null);
                    if (authStatus == AuthStatus.Sent)
                    {
                        authStatus = AuthStatus.Received;
                        var signalMessage = new SignalMessage();
                        Logger.Log("Tools. Process Message Type: " + signalMessage.SignalCode.ToString(), null);
                        signalMessage.Parse(data);
                        if (signalMessage.RefSequenceNumber != authSeqNo)
                        {
                            Logger.Log("Tools. Authentication Messages Dont Match", null);
                        }
                        switch (signalMessage.SignalCode)
                        {
                            case SignalCode.NAK:
                                Logger.Log("Tools. Bearer Link Authentication Failed", null);
                                await OnLinkActivationErrorAsync("Bearer Link Authentication Failed").SuppressContextFlow();
                                break;
                            case SignalCode.ACK:
                                if (signalMessage.ContainsParameter("LINKKEEPALIVE"))
                                {
                                    var param = (SignalMessage.SignalParameter<UINT_16>)signalMessage.GetParameter("LINKKEEPALIVE");
                                    Logger.Log("Tools. Keep Alive Timer proposed from Server " + param.Value.Data, null);
                                    // A proposal of 0 turns dead-link detection off; any other
                                    // value is handed to the link as the detection setting.
                                    if (param.Value.Data == 0)
                                    {
                                        bearerLink.DisableDeadLinkDetection();
                                    }
                                    else
                                    {
                                        bearerLink.EnableDeadLinkDetection(param.Value.Data);
                                    }
                                }
                                linkActivateAttempt = 0;
                                await OnActivatedAsync().SuppressContextFlow();
                                break;
                        }
                    }
                    else
                    {
                        OnBearerDataReceived(data);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Tools.AslHub.ProcessMessage: " + e, null);
                }
                finally
                {
                    Logger.Log("Tools.AslHub.ProcessMessage Returns", null);
                }
            }

            /// <summary>
            /// Used for both BoS payloads and bearer data. When the processor does not recognize
            /// the data, it returns null and this is logged. Exceptions are logged and swallowed,
            /// so one bad message does not break the link's callbacks.
            /// </summary>
            private void OnBearerDataReceived(byte[] data)
            {
                try
                {
                    Logger.Log("ApListener.ClientToolManager.OnBearerDataReceived Tool:0x" + tool?.ModuleId.ToString("X"), null);
                    var message = bearerMsgProcessor.ProcessMessage(data);
                    if(message != null)
                    {
                        Logger.Log(string.Format("{0}.{1}.{2} Tool:0x{3}, Bearer Message: {4}",
                            nameof(ApListener), nameof(ClientToolManager), nameof(OnBearerDataReceived), tool?.ModuleId.ToString("X"), message.ClassID),
                            null);
                        tool?.OnMessageReceived(message);
                    }
                    else
                    {
                        Logger.LogError(nameof(ApListener), nameof(ClientToolManager), nameof(OnBearerDataReceived) + " Tool:0x" + tool?.ModuleId.ToString("X") + ", Bearer Message: Unknown");
                    }
                }
                catch (Exception e)
                {
                    Logger.Log($"Tools.AslHub.OnBearerDataReceived {e}", "EXCEPTION");
                }
            }

            /// <summary>
            /// Once the bearer transport connects, this sends an AUTH over that link. It carries
            /// VERSION 513, the session handle (not the bearer handle) as connection identifier,
            /// this tool's module id, the device identifiers from local settings and LINKTYPE
            /// Bearer. These fields match the signal-link AUTH, apart from the module id and link
            /// type.
            /// </summary>
            private async void bearerLink_OnLinkActivated(object callbackobject)
            {
                try
                {
                    Logger.LogInformation(nameof(ClientToolManager), nameof(bearerLink_OnLinkActivated), "ModuleId: " + ModuleId.ToString("X"));
                    var connID = SessionHandle;
                    var req = new SignalMessage();
                    req.SignalCode = SignalCode.AUTH;
                    req.Destination = 0;
                    req.Source = ModuleId;
                    var version = new SignalMessage.SignalParameter<UINT_16>
                    {
                        Name = "VERSION",
                        Value = {Data = 513}
                    };
                    var connectionIdentifier = new SignalMessage.SignalParameter<STRING_ASCII>
                    {
                        Name = "CONNECTIONIDENTIFIER",
                        Value = {Data = connID}
                    };
                    var module = new SignalMessage.SignalParameter<UINT_16>
                    {
                        Name = "MODULEID",
                        Value = { Data = ModuleId }
                    };
                    var deviceUuid = new SignalMessage.SignalParameter<STRING_UNICODE>();
                    deviceUuid.Name = "DEVICE_UUID";
                    deviceUuid.Value.Data = SettingsDataContainer.Local.GetValue<string>("Uuid");
                    var extDeviceId = new SignalMessage.SignalParameter<STRING_UNICODE>();
                    extDeviceId.Name = "EXT_DEVICE_ID";
                    extDeviceId.Value.Data = SettingsDataContainer.Local.GetValue<string>("EMMID");
                    var extCustomerId = new SignalMessage.SignalParameter<STRING_UNICODE>();
                    extCustomerId.Name = "EXT_CUSTOMER_ID";
                    extCustomerId.Value.Data = SettingsDataContainer.Local.GetValue<string>("TenantId");
                    var linkTpe = new SignalMessage.SignalParameter<STRING_ASCII>
                    {
                        Name = "LINKTYPE",
                        Value = { Data = "Bearer" }
                    };
                    req.AddParameter(version);
                    req.AddParameter(connectionIdentifier);
                    req.AddParameter(module);
                    req.AddParameter(deviceUuid);
                    req.AddParameter(extDeviceId);
                    req.AddParameter(extCustomerId);
                    req.AddParameter(linkTpe);

                    // The reply's RefSequenceNumber is compared with this value when the reply is
                    // parsed.
                    authSeqNo = req.SequenceNumber;
                    // Set before sending: the server's reply can arrive before the send completes.
                    authStatus = AuthStatus.Sent;
                    await this.bearerLink.SendMessageAsync(req).SuppressContextFlow();
                }
                catch (Exception e)
                {
                    Logger.LogError(nameof(ClientToolManager), nameof(bearerLink_OnLinkActivated), string.Format("ModuleId: {0:X} {1}", ModuleId, e));
                }
                finally
                {
                    Logger.Log("Tools.AslHub.bearerLink_OnLinkActivated Returns", null);
                }
            }

            /// <summary>
            /// Retries activation while fewer than three retries have been made. After that, it
            /// NAKs the request in slot 0 with BERLINKCONNFAIL carrying the error text. When slot 0
            /// is empty, as it is after the original request has been ACKed, nothing is sent. The
            /// count is not reset here, so later failures go straight to the NAK branch.
            /// </summary>
            private async Task OnLinkActivationErrorAsync(string errMessage)
            {
                try
                {
                    if (this.linkActivateAttempt < 3)
                    {
                        this.linkActivateAttempt += 1;
                        await this.InitializeBearerLinkAsync().SuppressContextFlow();
                    }
                    else
                    {
                        if (bufferedSignalMsg.ContainsKey(0))
                        {
                            var signalResponse = SignalMessage.CreateResponseFrom(bufferedSignalMsg[0]);
                            signalResponse.SignalCode = SignalCode.NAK;
                            var param = new SignalMessage.SignalParameter<STRING_ASCII>();
                            param.Name = "BERLINKCONNFAIL";
                            param.Value.Data = errMessage;
                            signalResponse.AddParameter(param);
                            await RelaySignalAsync(signalResponse).SuppressContextFlow();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(nameof(ClientToolManager), nameof(OnLinkActivationErrorAsync), e);
                }
            }

            #region ITool
            bool IClientToolManager.IsActive => isActive;
            public IClientTool Tool => tool;

            async Task<bool> IClientToolManager.SendSignalAsync(SignalMessage msg)
            {
                return await SendSignalAsync(msg).SuppressContextFlow();
            }
            async Task<bool> IClientToolManager.RelaySignalAsync(SignalMessage msg)
            {
                return await RelaySignalAsync(msg).SuppressContextFlow();
            }
            /// <summary>
            /// Broadcasts an alert code as a NOTIFICATION session message from the tool service hub
            /// to the server connector, with a fresh GUID as MESSAGE_ID. The payload is UTF-16 JSON
            /// text. For example, alertCode 5 becomes {"AlertCode" : 5}. It returns false on any
            /// exception, or when the session is not OPEN.
            /// </summary>
            async Task<bool> IClientToolManager.SendAlertCodeInMessageAsync(int alertCode)
            {
                Logger.LogInformation(nameof(ClientToolManager), "SendAlertCodeInMessageAsync", $"alertCode: {alertCode}");
                try
                {
                    var signalMsg = new SignalMessage();
                    signalMsg.Source = (ushort)Tools.Reachability.ModuleId.DeviceConnector;
                    signalMsg.Destination = (ushort)Tools.Reachability.ModuleId.ServerConnector;
                    signalMsg.SignalCode = SignalCode.MESSAGE;
                    var from = new SignalMessage.SignalParameter<UINT_16>()
                    {
                        Name = "FROM",
                        Value = { Data = (ushort)Tools.Reachability.ModuleId.ToolSvcHub }
                    };
                    signalMsg.AddParameter(from);

                    var to = new SignalMessage.SignalParameter<UINT_16>()
                    {
                        Name = "TO",
                        Value = { Data = (ushort)Tools.Reachability.ModuleId.Broadcast }
                    };
                    signalMsg.AddParameter(to);

                    var msgType = new SignalMessage.SignalParameter<UINT_16>()
                    {
                        Name = "MESSAGE_TYPE",
                        Value = { Data = (ushort)SessionMessageType.NOTIFICATION }
                    };
                    signalMsg.AddParameter(msgType);

                    var msgId = new SignalMessage.SignalParameter<STRING_UNICODE>()
                    {
                        Name = "MESSAGE_ID",
                        Value = { Data = Guid.NewGuid().ToString() }
                    };
                    signalMsg.AddParameter(msgId);

                    var payload = new SignalMessage.SignalParameter<ARRAY_RAWBYTE>()
                    {
                        Name = "PAYLOAD",
                        Value = { Data = Encoding.Unicode.GetBytes($"{{\"AlertCode\" : {alertCode}}}") }
                    };
                    signalMsg.AddParameter(payload);

                    return await RelaySignalAsync(signalMsg).SuppressContextFlow();
                }
                catch (Exception ex)
                {
                    Logger.LogError(nameof(ClientToolManager), "SendAlertCodeInMessageAsync", ex);
                    return false;
                }
            }

            /// <summary>
            /// Sends the code as an INT_32 ALERTCODE parameter to the module that sent the tool
            /// request, with this tool as Source. It returns false on exception or outside OPEN.
            /// </summary>
            async Task<bool> IClientToolManager.SendAlertCodeAsync(int alertCode)
            {
                Logger.LogInformation(nameof(ClientToolManager), "SendAlertCodeAsync", $"alertCode: {alertCode}");
                try
                {
                    var signalMsg = new SignalMessage
                    {
                        SignalCode = SignalCode.ALERT,
                        Source = this.ModuleId,
                        Destination = this.RemoteModuleId
                    };
                    signalMsg.AddParameter<INT_32>(new SignalMessage.SignalParameter<INT_32>("ALERTCODE", alertCode));
                    return await this.SendSignalAsync(signalMsg).SuppressContextFlow();
                }
                catch (Exception ex)
                {
                    Logger.LogError(nameof(ClientToolManager), "SendAlertCodeAsync", ex);
                    return false;
                }
            }

            /// <summary>
            /// Returns false until link-up has completed. In BoS mode, the message bytes are
            /// wrapped in a BoS signal to the control module and sent through the signal link.
            /// Otherwise they go straight over the bearer link.
            /// </summary>
            async Task<bool> IClientToolManager.SendAsync(BearerMessage msg)
            {
                if (isActive)
                {
                    if (isBoS)
                    {
                        var signalMsg = new SignalMessage();
                        signalMsg.SignalCode = SignalCode.BoS;
                        signalMsg.Destination = GetControlModule();
                        signalMsg.Source = this.ModuleId;
                        var param = new SignalMessage.SignalParameter<ARRAY_BYTE>();
                        param.Name = "BOS";
                        param.Value.Data = msg.GetBytes();
                        signalMsg.AddParameter(param);
                        return await SendSignalAsync(signalMsg).SuppressContextFlow();
                    }
                    if (msg.ClassID == 72)
                    {
                        Logger.LogVerbose("SendAsync", " Sequence Number: " + msg.SequenceNumber + "]", "");
                    }
                    return await bearerLink.SendMessageAsync(msg).SuppressContextFlow();
                }
                return false;
            }

            /// <summary>
            /// Keeps only the low byte of ModuleId and adds 16640. For example, ModuleId 0x0305
            /// gives 0x05, and 16640 + 5 = 16645. Module ids that differ only in their high byte
            /// map to the same destination.
            /// </summary>
            private ushort GetControlModule()
            {
                return (ushort)(16640 + (byte)ModuleId);
            }
            #endregion

            /// <summary>
            /// Forwards to the listener, which only logs.
            /// </summary>
            void IClientToolManager.Suspended()
            {
                this.apListener.Suspended();
            }

            /// <summary>
            /// On session release, the tool is closed and the bearer link is dropped with closing
            /// set, so OnLinkDown is not raised as well.
            /// </summary>
            private void apListener_SessionReleased()
            {
                Logger.Log("ApListener.ClientManager.apListener_SessionReleased Called", "DEBUG");
                try
                {
                    tool?.OnClose();
                    TerminateBearerLink(true);
                }
                catch (Exception e)
                {
                    Logger.Log($"ApListener.ClientManager.apListener_SessionReleased {e}", "EXCEPTION");
                }
                finally
                {
                    Logger.Log("ApListener.ClientManager.apListener_SessionReleased Returns", "DEBUG");
                }
            }

            /// <summary>
            /// On suspension, the bearer link is dropped without closing, so an active tool
            /// receives OnLinkDown and can wait for a RECONNECT.
            /// </summary>
            private void apListener_SessionSuspended()
            {
                this.TerminateBearerLink();
            }

            /// <summary>
            /// Detaches from the listener first, so suspend and release events cannot reach a
            /// half-disposed manager. OnClose is guarded so that a throwing tool still gets
            /// disposed.
            /// </summary>
            public void Dispose()
            {
                isActive = false;
                if (apListener != null)
                {
                    apListener.SessionSuspended -= apListener_SessionSuspended;
                    apListener.SessionReleased -= apListener_SessionReleased;
                    apListener = null;
                }
                try
                {
                    tool?.OnClose();
                }
                catch (Exception e)
                {
                    Logger.Log($"ApListener.ClientManager.Dispose OnClose threw {e}", "EXCEPTION");
                }
                tool?.Dispose();
                tool = null;
                bearerLink?.Dispose();
                bearerLink = null;
            }
        }

        #region IApListener interface and Properties

        /// <summary>
        /// Rebuilt by every OpenSession and ReOpenSession. Its callbacks drive the state machine
        /// below.
        /// </summary>
        private LinkLayerInstance signalLink;
        /// <summary>
        /// Moves IDLE → SETUP → OPEN → CLEANUP → IDLE. SETUP can also fall back to IDLE when the
        /// setup timer expires.
        /// </summary>
        private SessionState state;
        /// <summary>
        /// A one-shot timer, started only by OpenSession, that returns a session still in SETUP to
        /// IDLE after setupTimeout.
        /// </summary>
        private Timer setupTimer;
        /// <summary>
        /// A one-shot timer, started on entering CLEANUP, that forces IDLE if the link's
        /// deactivation callback has not already done so.
        /// </summary>
        private Timer cleanupTimer;
        /// <summary>
        /// Maps each module id to its manager. An entry is added on TOOL_SVC_REQ and removed on
        /// disconnect, Forbidden, cleanup and dispose.
        /// </summary>
        private ConcurrentDictionary<ushort, ClientToolManager> tools;
        /// <summary>
        /// Holds the requests this class sent, keyed by SequenceNumber, until an ACK or NAK with a
        /// matching RefSequenceNumber arrives. The signal-link AUTH and participant GET queries are
        /// stored here.
        /// </summary>
        private ConcurrentDictionary<ushort, SignalMessage> sentMsgBuffer;

        public event SessionCreatedDelegate SessionCreated;
        public event SessionReleasedDelegate SessionReleased;
        public event SessionSuspendedDelegate SessionSuspended;
        public event SessionMessageReceivedDelegate SessionMessageReceived;
        public event EventHandler<ITool> ToolCreated;
        public event EventHandler<ITool> ToolClosed;
        public ISystemInformation deviceSystemInformation;

        public ushort DeviceMode { get; private set; }

        public SessionRequestOptions SessionRequestOptions { get; private set; } = new SessionRequestOptions();

        /// <summary>
        /// 120000 ms is two minutes.
        /// </summary>
        private int setupTimeout = 120000;
        /// <summary>
        /// These are the defaults until the signal-link AUTH ACK carries LINKKEEPALIVE. They are
        /// applied only when the session enters OPEN.
        /// </summary>
        private bool useKeepAlive = true;
        private int keepAliveInSeconds = 10;
        private const string DeviceCapabilities = "Assist.Device.Capabilities";
        private const string DeviceInformation = "Assist.Device.Information";

        /// <summary>
        /// Only records the handle and starts IDLE; nothing is connected until OpenSession.
        /// </summary>
        public ApListener(string sessionHandle, ISystemInformation systemInfo)
        {
            sentMsgBuffer = new ConcurrentDictionary<ushort, SignalMessage>();
            tools = new ConcurrentDictionary<ushort, ClientToolManager>();
            SessionHandle = sessionHandle;
            deviceSystemInformation = systemInfo;
            state = SessionState.IDLE;
        }

        public string SessionHandle { get; private set; }

        /// <summary>
        /// Starts a fresh session with the two-minute setup deadline, then connects the signal
        /// link. An invalid session handle URI makes this throw.
        /// </summary>
        public void OpenSession()
        {
            Logger.Log("ApListener.OpenSession() Called at State: " + state.ToString(), null);
            TransitionState_Setup(timeout: true);
            AttemptCpConnection();
            this.UpdateTroubleshootingData();
        }

        /// <summary>
        /// Reconnects without starting a new setup timer. After a drop in OPEN, where the timer was
        /// disposed, reconnection has no deadline. A reopen during the first SETUP still runs under
        /// the original timer, and repeated SETUP entries return early.
        /// </summary>
        public void ReOpenSession()
        {
            Logger.Log("ApListener.ReOpenSession() Called at State: " + state.ToString(), null);
            TransitionState_Setup(timeout: false);
            AttemptCpConnection();
            this.UpdateTroubleshootingData();
        }

        /// <summary>
        /// Returns null when no manager exists for the id.
        /// </summary>
        public IClientToolManager GetToolManager(ushort toolId)
        {
            return tools.TryGetValue(toolId, out var manager) ? manager : null;
        }

        /// <summary>
        /// The query runs lazily, so it reflects the dictionary at the time of enumeration, not at
        /// the time of the call.
        /// </summary>
        public IEnumerable<ushort> GetConnectedTools()
        {
            return tools.Values.Where(t => t.IsInitialized).Select(t => t.ModuleId);
        }

        /// <summary>
        /// The previous link is detached and disposed before the new one is made, so stale
        /// callbacks cannot drive the state machine. The transport comes from the URI scheme,
        /// matched case-insensitively, and stays TCP when the scheme matches no enum member.
        /// Exceptions are logged and rethrown to the caller.
        /// </summary>
        private void AttemptCpConnection()
        {
            try
            {
                var uri = new Uri(this.SessionHandle);
                string address = uri.Host;
                int port = uri.Port;
                string scheme = uri.Scheme;
                if (this.signalLink != null)
                {
                    this.signalLink.OnDataReceived -= this.SignalLink_OnDataReceived;
                    this.signalLink.OnLinkActivated -= this.SignalLink_OnLinkActivated;
                    this.signalLink.OnLinkActivationFailed -= this.SignalLink_OnLinkActivationFailed;
                    this.signalLink.OnLinkDeactivated -= this.SignalLink_OnLinkDeactivated;
                    this.signalLink.OnLinkInactivityTimeout -= this.SignalLink_OnLinkInactivityTimeout;
                    this.signalLink.Dispose();
                }


                this.signalLink = new LinkLayerInstance(this.SessionHandle);
                this.signalLink.OnDataReceived += this.SignalLink_OnDataReceived;
                this.signalLink.OnLinkActivated += this.SignalLink_OnLinkActivated;
                this.signalLink.OnLinkActivationFailed += this.SignalLink_OnLinkActivationFailed;
                this.signalLink.OnLinkDeactivated += this.SignalLink_OnLinkDeactivated;
                this.signalLink.OnLinkInactivityTimeout += this.SignalLink_OnLinkInactivityTimeout;


                var config = new RawTransportChannelConfig();
                config.RemoteEndpoint.Address = address;
                config.RemoteEndpoint.Port = port;
                config.transportChannelInUse = enumTransportChannel.TCP;
                config.PKI.Location = RawTransportChannelConfig.PkiConfig.CertLocation.File;

                try
                {
                    config.transportChannelInUse = (enumTransportChannel)Enum.Parse(typeof(enumTransportChannel), scheme, true);
                }
                catch (Exception)
                {
                }

                this.signalLink.ActivateLink(config, this.SessionHandle);
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.AttemptCPConnection: {e}", "EXCEPTION");
                throw;
            }
        }

        /// <summary>
        /// Ignored in IDLE and CLEANUP, where a quiet link is expected. From 30000 ms on, the
        /// session is marked suspended, which makes every manager drop its bearer link, and the
        /// signal link is reopened.
        /// </summary>
        private void SignalLink_OnLinkInactivityTimeout(long inactivityPeriodInMilliseconds)
        {
            Logger.Log($"ApListener.SessionLayerInstance.signalLink_OnLinkInactivityTimeout State: {state}", "DEBUG");
            try
            {
                if (state == SessionState.IDLE || state == SessionState.CLEANUP)
                    return;
                if (inactivityPeriodInMilliseconds >= 30 * 1000L)
                {
                    this.NotifySessionSuspended();
                    this.ReOpenSession();
                }
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.SessionLayerInstance.signalLink_OnLinkInactivityTimeout: {e}", "EXCEPTION");
            }
        }

        /// <summary>
        /// In CLEANUP, deactivation is the expected end of teardown, so the state goes to IDLE at
        /// once without waiting for the cleanup timer. In SETUP or OPEN, it is treated as a drop:
        /// suspend, then reopen.
        /// </summary>
        private void SignalLink_OnLinkDeactivated(object callbackobject)
        {
            Logger.Log($"ApListener.SessionLayerInstance.signalLink_OnLinkDeactivated State: {state}", "DEBUG");
            try
            {
                if (state == SessionState.IDLE)
                    return;
                else if (state == SessionState.CLEANUP)
                {
                    this.TransitionState_Idle();
                    return;
                }
                this.NotifySessionSuspended();
                this.ReOpenSession();
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.SessionLayerInstance.signalLink_OnLinkDeactivated: {e}", "EXCEPTION");
            }
        }

        /// <summary>
        /// The failure is recorded in the troubleshooting history with code 0. A retry happens only
        /// in SETUP and has no count limit. Retries stop when the setup timer moves the state to
        /// IDLE.
        /// </summary>
        private void SignalLink_OnLinkActivationFailed(string errMessage, object callbackobject)
        {
            try
            {
                TroubleshootingDataContainer.Local.AppendSessionHistory(this.SessionHandle, 0, errMessage);

                Logger.Log("ApListener.Link Activation Failed: " + errMessage, "ERROR");
                if (state == SessionState.SETUP)
                {
                    this.ReOpenSession();
                }
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("ApListener.signalLink_OnLinkActivationFailed {0}", e), "EXCEPTION");
            }
        }

        /// <summary>
        /// Authenticates the new signal link with the device connector as module and LINKTYPE
        /// Signal. The request is buffered before it is sent, so even an ACK that arrives at once
        /// can be matched. A successful send is recorded with code 200, and any exception with code
        /// 0.
        /// </summary>
        private async void SignalLink_OnLinkActivated(object callbackobject)
        {
            Logger.Log($"ApListener.SessionLayerInstance.signalLink_OnLinkActivated State: {state}", "DEBUG");
            try
            {
                var connID = SessionHandle;
                var msgSignal = new SignalMessage();
                msgSignal.SignalCode = SignalCode.AUTH;
                msgSignal.Destination = 0;
                msgSignal.Source = (ushort)ModuleId.DeviceConnector;
                var param1 = new SignalMessage.SignalParameter<UINT_16>
                {
                    Name = "VERSION",
                    Value = { Data = 513 }
                };
                var param2 = new SignalMessage.SignalParameter<STRING_ASCII>();
                param2.Name = "CONNECTIONIDENTIFIER";
                param2.Value.Data = connID;
                var param3 = new SignalMessage.SignalParameter<UINT_16>
                {
                    Name = "MODULEID",
                    Value = { Data = (ushort)ModuleId.DeviceConnector }
                };
                var deviceUuid = new SignalMessage.SignalParameter<STRING_UNICODE>();
                deviceUuid.Name = "DEVICE_UUID";
                deviceUuid.Value.Data = SettingsDataContainer.Local.GetValue<string>("Uuid");
                var extDeviceId = new SignalMessage.SignalParameter<STRING_UNICODE>();
                extDeviceId.Name = "EXT_DEVICE_ID";
                extDeviceId.Value.Data = SettingsDataContainer.Local.GetValue<string>("EMMID");
                var extCustomerId = new SignalMessage.SignalParameter<STRING_UNICODE>();
                extCustomerId.Name = "EXT_CUSTOMER_ID";
                extCustomerId.Value.Data = SettingsDataContainer.Local.GetValue<string>("TenantId");
                var param4 = new SignalMessage.SignalParameter<STRING_ASCII>();
                param4.Name = "LINKTYPE";
                param4.Value.Data = "Signal";
                msgSignal.AddParameter(param1);
                msgSignal.AddParameter(param2);
                msgSignal.AddParameter(param3);
                msgSignal.AddParameter(deviceUuid);
                msgSignal.AddParameter(extDeviceId);
                msgSignal.AddParameter(extCustomerId);
                msgSignal.AddParameter(param4);
                // A duplicate sequence number is only logged. The message is still sent, but a
                // reply will match the entry already buffered.
                if(!sentMsgBuffer.TryAdd(msgSignal.SequenceNumber, msgSignal))
                {
                    Logger.Log($"ApListener.SessionLayerInstance.signalLink_OnLinkActivated: sentMsgBuffer add failed {msgSignal.SequenceNumber}", "ERROR");
                }
                await signalLink.SendMessageAsync(msgSignal).SuppressContextFlow();
                TroubleshootingDataContainer.Local.AppendSessionHistory(this.SessionHandle, 200, "OK");
            }
            catch (Exception e)
            {
                TroubleshootingDataContainer.Local.AppendSessionHistory(this.SessionHandle, 0, e.Message);
                Logger.Log("ApListener.SessionLayerInstance.signalLink_OnLinkActivated: " + e, "EXCEPTION");
            }
        }

        /// <summary>
        /// Parses each raw frame and dispatches it. Exceptions from parsing or handling are logged,
        /// so the link keeps delivering.
        /// </summary>
        private async void SignalLink_OnDataReceived(byte[] data, object callbackobject)
        {
            try
            {
                Logger.Log("ApListener.SessionLayerInstance.signalLink_OnDataReceived Called", null);
                var signalMessage = new SignalMessage();
                signalMessage.Parse(data);
                Logger.Log("ApListener.Signal Message: " + signalMessage.SignalCode.ToString() + " Source: " + signalMessage.Source.ToString("X") + " Destination: " + signalMessage.Destination.ToString("X"), null);
                await OnSignalMessageReceivedAsync(signalMessage).SuppressContextFlow();
            }
            catch (Exception e)
            {
                Logger.Log("ApListener.SessionLayerInstance.signalLink_OnDataReceived: " + e, null);
            }
            finally
            {
                Logger.Log("ApListener.SessionLayerInstance.signalLink_OnDataReceived Returns", null);
            }
        }

        /// <summary>
        /// Signals addressed to anything other than 32768 go to the tool manager whose module id
        /// equals the Destination. Signals addressed to 32768 are handled here, by signal code.
        /// </summary>
        private async Task OnSignalMessageReceivedAsync(SignalMessage sigMsg)
        {
            Logger.Log("ApListener.AslHub.sessionLayerInstance_SignalMessageReceived Called " + sigMsg.SignalCode.ToString(), null);

            try
            {
                if (sigMsg.Destination != 32768)
                {
                    RouteSignal(sigMsg);
                    return;
                }

                switch (sigMsg.SignalCode)
                {
                    // An ACK with no buffered request is ignored. An AUTH ACK may set keep-alive,
                    // with 0 turning it off. A GET ACK carrying QUERY_RESULT is merged into the
                    // saved GET and published. Every matched entry is removed. The session does
                    // not become OPEN here; that waits for PEER_CONNECT_REQ.
                    case SignalCode.ACK:
                        if (!sentMsgBuffer.ContainsKey(sigMsg.RefSequenceNumber))
                        {
                            Logger.Log("ApListener.Unexpected ACK", null);
                            break;
                        }

                        var saveMsg = sentMsgBuffer[sigMsg.RefSequenceNumber];
                        if (saveMsg.SignalCode == SignalCode.AUTH)
                        {
                            Logger.Log("ApListener.Authorization ACK Accepted", null);
                            if (sigMsg.ContainsParameter("LINKKEEPALIVE"))
                            {
                                var param = (SignalMessage.SignalParameter<UINT_16>)sigMsg.GetParameter("LINKKEEPALIVE");
                                Logger.Log("ApListener.Keep Alive Timer proposed from Server " + param.Value.Data, null);
                                if (param.Value.Data == 0)
                                {
                                    useKeepAlive = false;
                                }
                                else
                                {
                                    useKeepAlive = true;
                                    keepAliveInSeconds = param.Value.Data;
                                }
                            }
                        }
                        else if (saveMsg.SignalCode == SignalCode.GET && sigMsg.ContainsParameter("QUERY_RESULT"))
                        {
                            // Subscribers get the GET message with its result, so they can tell
                            // it by its code (GET_MESSAGE) from other messages.
                            saveMsg.CopyParametersFrom(sigMsg);
                            NotifySessionMessageReceived(saveMsg);
                        }

                        sentMsgBuffer.TryRemove(sigMsg.RefSequenceNumber, out var _);
                        break;
                    // Accepted only in IDLE or SETUP; in other states it gets a NAK. Options that
                    // fail to deserialize fall back to defaults. When the parameter is absent, the
                    // previous options are kept.
                    case SignalCode.PEER_CONNECT_REQ:
                        if ((state == SessionState.IDLE) || (state == SessionState.SETUP))
                        {
                            if (sigMsg.ContainsParameter("SESSION_REQUEST_OPTIONS"))
                            {
                                var sessionOpt = sigMsg.GetParameter("SESSION_REQUEST_OPTIONS") as SignalMessage.SignalParameter<STRING_UNICODE>;
                                try
                                {
                                    if (sessionOpt?.Value != null)
                                    {
                                        Logger.Log("ApListener.Received SessionRequestOptions: SessionRequestOptions is provided", null);
                                        Logger.Log("ApListener.Received SessionRequestOptions: isEmpty? " + string.IsNullOrWhiteSpace(sessionOpt.Value.Data), null);

                                        SessionRequestOptions = JsonConvert.DeserializeObject<SessionRequestOptions>(sessionOpt.Value.Data);
                                    }
                                    else
                                    {
                                        SessionRequestOptions = new SessionRequestOptions();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Log("ApListener.Failed to deserialize SessionRequestOptions. Using defaults. Error: " + e, null);
                                    SessionRequestOptions = new SessionRequestOptions();
                                }
                            }

                            // This is sent straight on the link rather than through
                            // SendSignalAsync. Doing so lets the ACK go out before the state is
                            // OPEN, because SendSignalAsync would drop it.
                            await SendPeerConnectResponse(sigMsg).SuppressContextFlow();
                            TransitionState_Open();
                        }
                        else
                        {
                            await this.SendError(sigMsg).SuppressContextFlow();
                        }
                        break;
                    // Accepted in OPEN or SETUP. The ACK goes directly on the link before cleanup,
                    // because cleanup deactivates that link.
                    case SignalCode.PEER_DISCONNECT:
                        if (state == SessionState.OPEN || state == SessionState.SETUP)
                        {
                            var msgResponse = SignalMessage.CreateResponseFrom(sigMsg);
                            msgResponse.Source = (ushort)ModuleId.DeviceConnector;
                            msgResponse.SignalCode = SignalCode.ACK;
                            await this.signalLink.SendMessageAsync(msgResponse).SuppressContextFlow();
                            TransitionState_Cleanup();
                        }
                        else
                        {
                            await this.SendError(sigMsg).SuppressContextFlow();
                        }
                        break;
                    // Removes the buffered request. Rejection of the signal-link AUTH ends the
                    // session through cleanup; a NAK for anything else is only logged.
                    case SignalCode.NAK:
                        if (!sentMsgBuffer.TryRemove(sigMsg.RefSequenceNumber, out SignalMessage msg))
                        {
                            Logger.Log("ApListener.Unexpected NAK", null);
                            break;
                        }
                        if (msg.SignalCode == SignalCode.AUTH)
                        {
                            string reason = sigMsg.GetParameter<STRING_ASCII>("DESCRIPTION")?.Value?.Data ?? "No DESCRIPTION provided or DESCRIPTION had an unexpected type.";

                            Logger.LogCritical(nameof(ApListener), nameof(OnSignalMessageReceivedAsync), "Authorization has been Rejected - Reason : " + reason);
                            TransitionState_Cleanup();
                        }
                        else
                        {
                            Logger.LogError(nameof(ApListener), nameof(OnSignalMessageReceivedAsync), string.Format("NAK for Code: {0}", msg.SignalCode));
                        }
                        break;
                    // The checks run in a fixed order: MODULEID is present, VERSION is high
                    // enough, the tool is registered, the security descriptor allows it, and the
                    // manager can be added. A tool id that already has a manager restarts
                    // authentication on it. StartToolAsync is not awaited, so signal handling
                    // continues while the tool authenticates.
                    case SignalCode.TOOL_SVC_REQ:
                        if (!sigMsg.ContainsParameter("MODULEID"))
                        {
                            await SendModuleIDParamNotFoundErrorAsync(sigMsg).SuppressContextFlow();
                            break;
                        }
                        // A lifted comparison with null is false. So a missing VERSION is refused
                        // and reported as 0, VERSION 0 is refused, and VERSION 2 passes.
                        if (!(sigMsg.GetParameter<UINT_8>("VERSION")?.Value.Data >= 1))
                        {
                            var signalResponse = SignalMessage.CreateResponseFrom(sigMsg);
                            signalResponse.SignalCode = SignalCode.NAK;
                            signalResponse.CopyParametersFrom(sigMsg);
                            signalResponse.AddParameter(new SignalMessage.SignalParameter<UINT_8>("VERSIONUNSUPPORTED", sigMsg.GetParameter<UINT_8>("VERSION")?.Value.Data ?? 0x00));
                            await SendSignalAsync(signalResponse).SuppressContextFlow();
                            break;
                        }
                        var moduleId = ((SignalMessage.SignalParameter<UINT_16>)sigMsg.GetParameter("MODULEID")).Value.Data;
                        if (!tools.ContainsKey(moduleId))
                        {
                            if (ClientToolFactory.IsToolRegistered(moduleId))
                            {
                                if (!IsToolSupportedBySecurityDescriptor(moduleId))
                                {
                                    Logger.Log("ApListener.OnSignalMessageReceivedAsync Security Descriptor not support this tool. " + moduleId.ToString("X"), "CRITICAL");
                                    var signalResponse = SignalMessage.CreateResponseFrom(sigMsg);
                                    signalResponse.SignalCode = SignalCode.NAK;
                                    signalResponse.CopyParametersFrom(sigMsg);
                                    signalResponse.AddParameter(new SignalMessage.SignalParameter<UINT_16>("MODULEINSTANTIATIONFAILED", moduleId));
                                    await SendSignalAsync(signalResponse).SuppressContextFlow();
                                    break;
                                }
                                var manager = new ClientToolManager(this, moduleId);
                                if (tools.TryAdd(moduleId, manager))
                                {
                                    _ = StartToolAsync(sigMsg, moduleId);
                                }
                                else
                                {
                                    Logger.Log("ApListener.OnSignalMessageReceivedAsync Tool add to collection failed. " + moduleId.ToString("X"), "CRITICAL");
                                    var signalResponse = SignalMessage.CreateResponseFrom(sigMsg);
                                    signalResponse.SignalCode = SignalCode.NAK;
                                    signalResponse.CopyParametersFrom(sigMsg);
                                    signalResponse.AddParameter(new SignalMessage.SignalParameter<UINT_16>("MODULEINSTANTIATIONFAILED", moduleId));
                                    await SendSignalAsync(signalResponse).SuppressContextFlow();
                                    break;
                                }
                            }
                            else
                            {
                                Logger.Log("ApListener.OnSignalMessageReceivedAsync Tool Not Registered. " + moduleId.ToString("X"), "CRITICAL");
                                await SendModuleNotFoundErrorAsync(sigMsg, moduleId).SuppressContextFlow();
                                break;
                            }
                        }
                        else
                        {
                            _ = StartToolAsync(sigMsg, moduleId);
                            break;
                        }
                        break;
                    // Answers the server's query for device information or capabilities.
                    case SignalCode.GET:
                        await ProcessQueryResponseAsync(sigMsg).SuppressContextFlow();
                        break;
                    // The manager ACKs the disconnect while terminating. Only then is it removed,
                    // announced through ToolClosed and disposed.
                    case SignalCode.TOOL_SVC_DISCONNECT:
                        if (!sigMsg.ContainsParameter("MODULEID"))
                        {
                            await SendModuleIDParamNotFoundErrorAsync(sigMsg).SuppressContextFlow();
                            break;
                        }
                        var toolModuleId = ((SignalMessage.SignalParameter<UINT_16>)sigMsg.GetParameter("MODULEID")).Value.Data;
                        if (!tools.ContainsKey(toolModuleId))
                        {
                            var signalResponse = SignalMessage.CreateResponseFrom(sigMsg);
                            signalResponse.SignalCode = SignalCode.NAK;
                            signalResponse.CopyParametersFrom(sigMsg);
                            signalResponse.AddParameter(new SignalMessage.SignalParameter<STRING_ASCII>("DESCRIPTION", "The Requested Tool does not exist in the Collection"));
                            await SendSignalAsync(signalResponse).SuppressContextFlow();
                            break;
                        }
                        Logger.Log("ApListener.Sending Signal on Tool Link " + sigMsg.SignalCode.ToString(), null);
                        await tools[toolModuleId].TerminateAsync(sigMsg).SuppressContextFlow();
                        if (tools.TryRemove(toolModuleId, out var clientToolManager))
                        {
                            NotifyToolClosed(clientToolManager.Tool);
                            clientToolManager.Dispose();
                        }
                        break;
                    // Delivered to the manager registered under the message's Destination, or
                    // dropped with a log entry.
                    case SignalCode.BoS:
                        var toolId = sigMsg.Destination;
                        if (!tools.ContainsKey(toolId))
                        {
                            Logger.Log("ApListener. BoS. Tool Not Found: " + sigMsg.Destination.ToString(), null);
                            break;
                        }
                        tools[toolId].OnSignalMessageReceived(sigMsg);
                        break;
                    // A participant-list change triggers a GET query for the participants. The
                    // query is buffered, so the ACK branch can publish its QUERY_RESULT. ALERTs
                    // without that parameter are ignored.
                    case SignalCode.ALERT:
                        if (sigMsg.ContainsParameter("PARTICIPANT_LIST_CHANGED"))
                        {
                            var msgSignal = new SignalMessage();
                            msgSignal.Source = (ushort)ModuleId.DeviceConnector;
                            msgSignal.SignalCode = SignalCode.GET;
                            msgSignal.Destination = (ushort)Tools.Reachability.ModuleId.ServerConnector;

                            var query = new VeltaLio.Tools.Messages.GetMessage.Query()
                            {
                                ReferenceId = Guid.NewGuid().ToString()
                            };
                            query.Nodes.Add(new QueryNode { Name = "Assist.Session.Collaboration.Participants", QueryType = (int)QueryType.GET });

                            var param = new SignalMessage.SignalParameter<STRING_UNICODE>
                            {
                                Name = "QUERY",
                                Value = { Data = JsonConvert.SerializeObject(query) },
                            };
                            msgSignal.AddParameter(param);

                            this.sentMsgBuffer.TryAdd(msgSignal.SequenceNumber, msgSignal);
                            await signalLink.SendMessageAsync(msgSignal).SuppressContextFlow();
                        }
                        break;
                    // Needs FROM, TO and MESSAGE_ID. A message whose RefSequenceNumber matches a
                    // MESSAGE this class sent is a reply, and handling stops there. Any other
                    // message is published and acknowledged back to its sender, with the incoming
                    // FROM as TO and the same MESSAGE_ID.
                    case SignalCode.MESSAGE:
                        if (sigMsg.ContainsParameter("FROM") && sigMsg.ContainsParameter("TO") && sigMsg.ContainsParameter("MESSAGE_ID"))
                        {
                            if (this.sentMsgBuffer.ContainsKey(sigMsg.RefSequenceNumber) && this.sentMsgBuffer[sigMsg.RefSequenceNumber].SignalCode == SignalCode.MESSAGE)
                            {
                                var respSignal = this.sentMsgBuffer[sigMsg.RefSequenceNumber];
                                if (!respSignal.ContainsParameter("MESSAGE_TYPE") ||
                                    ((SignalMessage.SignalParameter<UINT_16>)respSignal.GetParameter("MESSAGE_TYPE")).Value.Data !=
                                    (ushort)SessionMessageType.ACKNOWLEDGEMENT)
                                {
                                    break;
                                }
                                break;
                            }

                            NotifySessionMessageReceived(sigMsg);
                            var msgSignal = new SignalMessage();
                            msgSignal.Source = (ushort)ModuleId.DeviceConnector;
                            msgSignal.Destination = (ushort)ModuleId.ServerConnector;
                            msgSignal.SignalCode = SignalCode.MESSAGE;
                            var param1 = new SignalMessage.SignalParameter<UINT_16>
                            {
                                Name = "FROM",
                                Value = { Data = (ushort)ModuleId.ToolSvcHub }
                            };
                            msgSignal.AddParameter(param1);

                            var param3 = (SignalMessage.SignalParameter<UINT_16>)sigMsg.GetParameter("FROM");
                            param3.Name = "TO";
                            msgSignal.AddParameter(param3);

                            var param4 = new SignalMessage.SignalParameter<UINT_16>();
                            param4.Name = "MESSAGE_TYPE";
                            param4.Value.Data = (ushort)SessionMessageType.ACKNOWLEDGEMENT;
                            msgSignal.AddParameter(param4);

                            var param5 = (SignalMessage.SignalParameter<STRING_UNICODE>)sigMsg.GetParameter("MESSAGE_ID");
                            msgSignal.AddParameter(param5);
                            await this.signalLink.SendMessageAsync(msgSignal).SuppressContextFlow();
                        }
                        break;
                    default:
                        Logger.Log("ApListener. Cannot Process this Request: " + sigMsg.SignalCode.ToString(), null);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Log("ApListener.AslHub.sessionLayerInstance_SignalMessageReceived: " + e, "EXCEPTION");
            }
        }

        /// <summary>
        /// Only the screen viewer, window session and file transfer modules can pass, each checked
        /// against its own feature. Any other id, or null, returns false, so TOOL_SVC_REQ NAKs it
        /// even when it is registered.
        /// </summary>
        private bool IsToolSupportedBySecurityDescriptor(ushort? moduleId)
        {
            if (moduleId != null)
            {
                switch (moduleId)
                {
                    case (ushort)Tools.Reachability.ModuleId.ScreenViewer:
                        return SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(FeatureTypes.ScreenView);
                    case (ushort)Tools.Reachability.ModuleId.WindowSession:
                        return SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(FeatureTypes.WindowSession);
                    case (ushort)Tools.Reachability.ModuleId.FileTransfer:
                        return SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(FeatureTypes.FileTransfer);
                }
            }
            return false;
        }

        /// <summary>
        /// NAKs a session-level request that the current state does not allow, reporting the state
        /// name. It is sent straight on the link, so it goes out in any state.
        /// </summary>
        protected internal async Task SendError(SignalMessage sigMsg)
        {
            var signalMessage = SignalMessage.CreateResponseFrom(sigMsg);
            signalMessage.Source = (ushort)ModuleId.DeviceConnector;
            signalMessage.SignalCode = SignalCode.NAK;
            var param1 = new SignalMessage.SignalParameter<STRING_ASCII>();
            param1.Name = "CurrentState";
            param1.Value.Data = state.ToString();
            signalMessage.AddParameter(param1);
            var param2 = new SignalMessage.SignalParameter<STRING_ASCII>();
            param2.Name = "DESCRIPTION";
            param2.Value.Data = "Cannot Process PeerConnectRequest in State " + state.ToString();
            signalMessage.AddParameter(param2);
            await this.signalLink.SendMessageAsync(signalMessage).SuppressContextFlow();
        }

        /// <summary>
        /// ACKs the peer connect with VERSION 513 and the audit-enabled tools as comma-separated
        /// decimal module ids. It uses the link directly because the state is not yet OPEN.
        /// </summary>
        protected internal async Task SendPeerConnectResponse(SignalMessage sigMsg)
        {
            var signalMessage = SignalMessage.CreateResponseFrom(sigMsg);
            signalMessage.Source = (ushort)ModuleId.DeviceConnector;
            signalMessage.SignalCode = SignalCode.ACK;

            ushort clientProtocolVersion = 513;

            var param3 = new SignalMessage.SignalParameter<UINT_16>();
            param3.Name = "VERSION";
            param3.Value.Data = clientProtocolVersion;
            signalMessage.AddParameter(param3);
            Logger.Log($"ApListener.AslHub.sessionLayerInstance_SignalMessageReceived PEER_CONNECT_REQ {state} sending clientProtocolVersion= " + clientProtocolVersion.ToString(), null);

            var devauditEnabledTools = new ushort[]{
                (ushort)Tools.Reachability.ModuleId.WindowSession,
                (ushort)Tools.Reachability.ModuleId.FileTransfer};

            var param4 = new SignalMessage.SignalParameter<STRING_UNICODE>();
            param4.Name = "DEV_AUDIT_ENABLED_TOOLS";
            param4.Value.Data = string.Join(",", devauditEnabledTools);
            signalMessage.AddParameter(param4);

            Logger.Log($"ApListener.AslHub.sessionLayerInstance_SignalMessageReceived PEER_CONNECT_REQ {state} sending DEV_AUDIT_ENABLED_TOOLS= " + param4.Value.Data, null);

            await this.signalLink.SendMessageAsync(signalMessage).SuppressContextFlow();
        }

        /// <summary>
        /// Goes through SendSignalAsync, so chat is sent only while OPEN and keeps its caller's
        /// Source.
        /// </summary>
        public async Task SendChatSignalMessageAsync(SignalMessage chatMsg)
        {
            await SendSignalAsync(chatMsg).SuppressContextFlow();
        }

        /// <summary>
        /// The connection mode defaults to DESKTOP unless the request carries CONNECTION_MODE.
        /// Success initializes the tool and raises ToolCreated. Forbidden removes and disposes the
        /// manager. NotAuthenticated leaves the manager waiting for the AUTH reply, and ToolCreated
        /// is raised later through NotifyToolCreated(ushort). Exceptions are logged and do not
        /// leave this method.
        /// </summary>
        private async Task StartToolAsync(SignalMessage sigMsg, ushort toolId)
        {
            try
            {
                if (!tools.ContainsKey(toolId))
                {
                    Logger.LogCritical(nameof(ApListener), nameof(StartToolAsync), $"Tool [{toolId:X}] Does not exists!");
                    return;
                }
                var toolManager = tools[toolId];
                ushort deviceMode = (ushort)DeviceConnectionMode.DESKTOP;
                if (sigMsg.ContainsParameter("CONNECTION_MODE"))
                {
                    var specifiedMode = (SignalMessage.SignalParameter<UINT_16>)sigMsg.GetParameter("CONNECTION_MODE");
                    if(specifiedMode != null)
                    {
                        deviceMode = specifiedMode.Value.Data;
                    }
                }
                toolManager.IsTSRAuthentication = true;
                var response = await toolManager.AuthenticateAsync(sigMsg, deviceMode).SuppressContextFlow();
                if (response == AuthenticationResponseCode.AuthenticationSuccess)
                {
                    await toolManager.InitializeAsync(sigMsg).SuppressContextFlow();
                    NotifyToolCreated(toolManager.Tool);
                }
                else if (response == AuthenticationResponseCode.Forbidden)
                {
                    // The out argument reuses the local, so the instance removed from the
                    // dictionary is the one disposed.
                    if(tools.TryRemove(toolManager.ModuleId, out toolManager))
                    {
                        toolManager.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogCritical(nameof(ApListener), nameof(StartToolAsync), e);
            }
        }

        /// <summary>
        /// NAKs a request that lacks MODULEID, echoing its parameters. It goes through
        /// SendSignalAsync, so nothing is sent outside OPEN.
        /// </summary>
        private async Task SendModuleIDParamNotFoundErrorAsync(SignalMessage sigMsg)
        {
            Logger.Log("ApListener. No ModuleID Specified in " + sigMsg.SignalCode.ToString(), null);
            var signalMessage = SignalMessage.CreateResponseFrom(sigMsg);
            signalMessage.SignalCode = SignalCode.NAK;
            signalMessage.CopyParametersFrom(sigMsg);
            signalMessage.AddParameter(new SignalMessage.SignalParameter<STRING_ASCII>("INSUFFICIENTPARAMS", "MODULEID"));
            await SendSignalAsync(signalMessage).SuppressContextFlow();
        }

        /// <summary>
        /// NAKs a request for a module the factory has no registration for, echoing its parameters
        /// and adding MODULENOTFOUND.
        /// </summary>
        private async Task SendModuleNotFoundErrorAsync(SignalMessage sigMsg, ushort moduleId)
        {
            Logger.Log("ApListener. Module Not Found! " + sigMsg.SignalCode.ToString(), null);
            var signalMessage = SignalMessage.CreateResponseFrom(sigMsg);
            signalMessage.SignalCode = SignalCode.NAK;
            signalMessage.CopyParametersFrom(sigMsg);
            signalMessage.AddParameter(new SignalMessage.SignalParameter<UINT_16>("MODULENOTFOUND", moduleId));
            await SendSignalAsync(signalMessage).SuppressContextFlow();
        }

        /// <summary>
        /// A destination with no manager is only logged, as can happen after the tool has been
        /// closed.
        /// </summary>
        private void RouteSignal(SignalMessage signalMsg)
        {
            if (tools.ContainsKey(signalMsg.Destination))
            {
                if (tools[signalMsg.Destination] != null)
                {
                    tools[signalMsg.Destination].OnSignalMessageReceived(signalMsg);
                }
            }
            else
            {
                Logger.Log("ApListener.AslHub.SignalMessageReceived: TOOL " + signalMsg.Destination.ToString() + " CLOSED ALREADY OR NOT FOUND.", null);
            }
        }

        /// <summary>
        /// Every tool and relayed message passes through here. It sends only in OPEN and returns
        /// the link's result. Any other state, or an exception, returns false.
        /// </summary>
        private async Task<bool> SendSignalAsync(SignalMessage signalMsg)
        {
            try
            {
                Logger.Log("ApListener.SessionLayerInstance.SendSignal SRC: " + signalMsg.Source.ToString("X") + " DEST: " + signalMsg.Destination.ToString("X") + " CODE: " + signalMsg.SignalCode.ToString() + " SEQ: " + signalMsg.SequenceNumber.ToString() + " RSEQ: " + signalMsg.RefSequenceNumber.ToString() + " STATE: " + state.ToString(), (string)null);
                if (this.state == SessionState.OPEN)
                {
                    return await this.signalLink.SendMessageAsync(signalMsg).SuppressContextFlow();
                }
                else
                {
                    Logger.Log("Unable to Relay Message to Server in State " + state.ToString(), null);
                }
            }
            catch (Exception e)
            {
                Logger.Log("ApListener.SessionLayerInstance.RelaySignal: " + e, "EXCEPTION");
            }
            return false;
        }
        /// <summary>
        /// Overwrites Source with the device connector before sending, so relayed responses appear
        /// to come from the device and not from a tool.
        /// </summary>
        public async Task<bool> RelaySignalAsync(SignalMessage signalMsg)
        {
            signalMsg.Source = (ushort)ModuleId.DeviceConnector;
            Logger.Log("ApListener.SessionLayerInstance.RelaySignal SRC: " + signalMsg.Source.ToString("X") + " DEST: " + signalMsg.Destination.ToString("X") + " CODE: " + signalMsg.SignalCode.ToString() + " SEQ: " + signalMsg.SequenceNumber.ToString() + " RSEQ: " + signalMsg.RefSequenceNumber.ToString() + " STATE: " + state.ToString(), null);

            return await SendSignalAsync(signalMsg).SuppressContextFlow();
        }

        /// <summary>
        /// A missing or null QUERY parameter, a JSON failure, or any other exception gets a NAK
        /// naming QUERY. A successful result goes through SendSignalAsync, so it is only sent in
        /// OPEN.
        /// </summary>
        public async Task ProcessQueryResponseAsync(SignalMessage signalMsg)
        {
            try
            {
                if (!signalMsg.ContainsParameter("QUERY"))
                {
                    await Send_NAK_OnInsufficientQueryParameter(signalMsg).SuppressContextFlow();
                    return;
                }

                var queryParam = (SignalMessage.SignalParameter<STRING_UNICODE>)signalMsg.GetParameter("QUERY");
                if (queryParam == null)
                {
                    await Send_NAK_OnInsufficientQueryParameter(signalMsg).SuppressContextFlow();
                    return;
                }

                var querySignalInfo = JsonConvert.DeserializeObject<Query>(queryParam.Value.Data);
                var querySignalRespdata = CreateQueryResultJson(querySignalInfo.ReferenceId, querySignalInfo.Nodes);
                var msgResponse = SignalMessage.CreateResponseFrom(signalMsg);
                msgResponse.SignalCode = SignalCode.ACK;
                var param4 = new SignalMessage.SignalParameter<STRING_UNICODE>();
                param4.Name = "QUERY_RESULT";
                param4.Value.Data = querySignalRespdata;
                msgResponse.AddParameter(param4);
                Logger.Log("ApListener.ProcessQueryResponseAsync sendSignal with querySignalRespdata= " + querySignalRespdata, null);
                await SendSignalAsync(msgResponse).SuppressContextFlow();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApListener), nameof(ProcessQueryResponseAsync), ex.Message);
                await Send_NAK_OnInsufficientQueryParameter(signalMsg).SuppressContextFlow();
            }
        }

        /// <summary>
        /// Only the two node names in the constants produce results. Other names are skipped
        /// silently: a query for DeviceInformation and one unknown node returns a single node with
        /// status 200.
        /// </summary>
        private string CreateQueryResultJson(string refId, List<QueryNode> queryNodes)
        {
            var queryResult = new QueryResult()
            {
                ReferenceId = refId
            };

            for (int i = 0; i < queryNodes.Count; i++)
            {
                var nodeName = queryNodes[i].Name;
                switch (nodeName)
                {
                    case DeviceCapabilities:
                        var deviceCapabilitiesInfo = GetDeviceCapabilities();
                        queryResult.Nodes.Add(new QueryNodeResult()
                        {
                            Name = DeviceCapabilities,
                            DataFormat = (int)DataFormat.JSON,
                            DataType = DeviceCapabilities,
                            StatusCode = 200,
                            Data = JsonConvert.SerializeObject(deviceCapabilitiesInfo)
                        });
                        break;
                    case DeviceInformation:
                        var deviceInfo = GetDeviceInformation();
                        queryResult.Nodes.Add(new QueryNodeResult()
                        {
                            Name = DeviceInformation,
                            DataFormat = (int)DataFormat.JSON,
                            DataType = DeviceInformation,
                            StatusCode = 200,
                            Data = JsonConvert.SerializeObject(deviceInfo)
                        });
                        break;
                }
            }

            return JsonConvert.SerializeObject(queryResult);
        }

        private async Task Send_NAK_OnInsufficientQueryParameter(SignalMessage signalMessage)
        {
            var msgResponse = SignalMessage.CreateResponseFrom(signalMessage);
            msgResponse.SignalCode = SignalCode.NAK;
            msgResponse.CopyParametersFrom(signalMessage);
            var param2 = new SignalMessage.SignalParameter<STRING_ASCII>();
            param2.Name = "INSUFFICIENTPARAMS";
            param2.Value.Data = "QUERY";
            msgResponse.AddParameter(param2);
            Logger.Log("ApListener.Send_NAK_OnInsufficientQueryParameter", null);
            await this.RelaySignalAsync(msgResponse).SuppressContextFlow();
        }
        #endregion IApListener interface and Properties

        #region StateMachine

        /// <summary>
        /// Returns early when already IDLE, so SessionReleased is raised once per teardown even
        /// when the link callback and the cleanup timer both arrive. Managers react to that event
        /// by closing their tools.
        /// </summary>
        private void TransitionState_Idle()
        {
            try
            {
                if (state == SessionState.IDLE)
                    return;
                try
                {
                    cleanupTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                    cleanupTimer?.Dispose();
                    cleanupTimer = null;
                }
                catch (Exception)
                {
                    // ignored
                }
                state = SessionState.IDLE;
                try
                {
                    setupTimer?.Dispose();
                    setupTimer = null;
                }
                catch (Exception)
                {
                    // ignored
                }

                this.NotifySessionReleased();
            }
            catch (Exception e)
            {
                Logger.Log("ApListener.SessionLayerInstance.TransitionState_Idle: " + e, "EXCEPTION");
            }
        }

        /// <summary>
        /// A transition into SETUP while already in SETUP is ignored. A timer is created only when
        /// none exists and a timeout was asked for.
        /// </summary>
        private void TransitionState_Setup(bool timeout = true)
        {
            try
            {
                if (state == SessionState.SETUP)
                    return;
                state = SessionState.SETUP;
                if ((setupTimer == null) & timeout)
                    setupTimer = new Timer(OnSetupTimerCallback, null, setupTimeout /* 2 mins */, Timeout.Infinite);
            }
            catch (Exception e)
            {
                Logger.Log("ApListener.SessionLayerInstance.TransitionState_Setup: " + e, "EXCEPTION");
            }
        }

        /// <summary>
        /// Disposes the setup timer, so an opened session cannot be idled by it. The keep-alive
        /// values applied here are those from the AUTH ACK, which must arrive before
        /// PEER_CONNECT_REQ to take effect.
        /// </summary>
        private void TransitionState_Open()
        {
            try
            {
                if (state == SessionState.OPEN)
                    return;
                state = SessionState.OPEN;
                try
                {
                    if (setupTimer != null)
                    {
                        setupTimer.Dispose();
                        setupTimer = null;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
                this.NotifySessionCreated();
                if (this.useKeepAlive)
                {
                    Logger.Log("ApListener. KA on Signal Link Enabled " + this.keepAliveInSeconds, null);
                    this.signalLink.EnableDeadLinkDetection(this.keepAliveInSeconds);
                }
                else
                {
                    Logger.Log("ApListener. KA on Signal Link Disabled ", null);
                }
            }
            catch (Exception e)
            {
                Logger.Log("ApListener.SessionLayerInstance.TransitionState_Open: " + e, "EXCEPTION");
            }
        }

        /// <summary>
        /// Managers are copied out and the dictionary is cleared before they are disposed, so
        /// nothing can reach them while they close. ToolClosed is not raised for them. Either the
        /// link's deactivation callback or the two-second timer then moves the state to IDLE,
        /// whichever comes first.
        /// </summary>
        private void TransitionState_Cleanup()
        {
            try
            {
                if (state == SessionState.CLEANUP)
                    return;
                state = SessionState.CLEANUP;
                if (tools != null)
                {
                    var toolsList = new List<ClientToolManager>(tools.Values);
                    tools.Clear();
                    foreach (var manager in toolsList)
                    {
                        manager.Dispose();
                    }
                }
                if (cleanupTimer == null)
                    cleanupTimer = new Timer(OnCleanupTimerCallback, null, 2000 /* 2 seconds */, Timeout.Infinite);
                if (signalLink != null)
                {
                    signalLink.DisableDeadLinkDetection();
                    signalLink.DeactivateLink();
                }
            }
            catch (Exception e)
            {
                Logger.Log("ApListener.SessionLayerInstance.TransitionState_Cleanup: " + e, "EXCEPTION");
            }
        }

        /// <summary>
        /// The timer is stopped first. The state goes to IDLE only if the session is still in
        /// SETUP, so a session that reached OPEN or CLEANUP is left alone.
        /// </summary>
        private void OnSetupTimerCallback(object stateObj)
        {
            try
            {
                setupTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (state == SessionState.SETUP)
                {
                    Logger.Log("ApListener.Session Setup has expired. Transitioning to Idle", null);
                    TransitionState_Idle();
                }
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.{nameof(OnSetupTimerCallback)} {e}", "EXCEPTION");
            }
        }
        /// <summary>
        /// The timer reference is cleared even if disposal throws. IDLE is entered only if the
        /// deactivation callback has not already done it.
        /// </summary>
        private void OnCleanupTimerCallback(object stateObj)
        {
            Logger.Log("ApListener.SessionLayerInstance.CleanupTimerCallback: " + state.ToString(), null);
            try
            {
                cleanupTimer?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.{nameof(OnCleanupTimerCallback)} {e}", "EXCEPTION");
            }
            finally
            {
                cleanupTimer = null;
            }
            if (state == SessionState.CLEANUP)
            {
                TransitionState_Idle();
            }
        }
        #endregion StateMachine

        /// <summary>
        /// Exceptions from subscribers are logged and swallowed, so a state transition still
        /// completes.
        /// </summary>
        private void NotifySessionCreated()
        {
            try
            {
                Logger.Log("ApListener.NotifySessionCreated", null);
                SessionCreated?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.{nameof(NotifySessionCreated)} {e}", "EXCEPTION");
            }
        }

        /// <summary>
        /// Each manager drops its bearer link in response to this event.
        /// </summary>
        private void NotifySessionSuspended()
        {
            try
            {
                Logger.Log("ApListener.NotifySessionSuspended", null);
                SessionSuspended?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.{nameof(NotifySessionSuspended)} {e}", "EXCEPTION");
            }
        }

        private void NotifySessionReleased()
        {
            try
            {
                Logger.Log("ApListener.NotifySessionReleased", null);
                SessionReleased?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.{nameof(NotifySessionReleased)} {e}", "EXCEPTION");
            }
        }

        /// <summary>
        /// Subscribers receive incoming session messages and completed GET queries with their
        /// results merged in.
        /// </summary>
        private void NotifySessionMessageReceived(SignalMessage sigMessage)
        {
            try
            {
                Logger.Log("ApListener.NotifySessionMessageReceived", null);
                SessionMessageReceived?.Invoke(sigMessage);
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.{nameof(NotifySessionMessageReceived)} {e}", "EXCEPTION");
            }
        }

        /// <summary>
        /// A null tool is only logged. Otherwise the user's consent for this session and module is
        /// cleared before subscribers are told, so a reopened tool must be consented again.
        /// </summary>
        private void NotifyToolClosed(ITool tool)
        {
            try
            {
                if (tool == null)
                {
                    Logger.Log($"ApListener.NotifyToolClosed. State: {state}. Tool is null", "ERROR");
                    return;
                }
                Logger.Log($"ApListener.NotifyToolClosed Module: {tool.ModuleId.ToString("X")}, State: {state}", "DEBUG");
                // Set Consent is false when close the tool
                AuthProperties.SetIsUserConsented(SessionHandle, tool.ModuleId, value: false);
                ToolClosed?.Invoke(this, tool);
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.{nameof(NotifyToolClosed)} {e}", "EXCEPTION");
            }
        }


        /// <summary>
        /// Used when authentication finishes through an AUTH reply. If the manager has been removed
        /// in the meantime, nothing is raised.
        /// </summary>
        private void NotifyToolCreated(ushort toolId)
        {
            if (tools.TryGetValue(toolId, out var manager))
            {
                NotifyToolCreated(manager.Tool);
            }
        }

        private void NotifyToolCreated(ITool tool)
        {
            try
            {
                Logger.Log($"ApListener.NotifyToolCreated Module: {tool?.ModuleId.ToString("X")}, State: {state}", "DEBUG");
                ToolCreated?.Invoke(this, tool);
            }
            catch (Exception e)
            {
                Logger.Log($"ApListener.{nameof(NotifyToolCreated)} {e}", "EXCEPTION");
            }
        }

        /// <summary>
        /// UnattendedSupported is always reported as true. The other fields come from the injected
        /// system information and the authenticator.
        /// </summary>
        private DeviceInformation GetDeviceInformation()
        {
            var deviceInformation = new DeviceInformation
            {
                OperatingSystem = this.deviceSystemInformation.OperatingSystem,
                OSVersion = this.deviceSystemInformation.OperatingSystemVersion,
                FirmwareVersion = this.deviceSystemInformation.FirmwareVersion,
                Manufacturer = this.deviceSystemInformation.Manufacturer,
                Model = this.deviceSystemInformation.Model,
                AppVersion = this.deviceSystemInformation.ApplicationVersion,
                CurrentOperatingMode = VeltaLio.Auth.Authenticator.Instance.GetDeviceOperatingMode(),
                UnattendedSupported = true,
                DeviceSKU = VeltaLio.Auth.Authenticator.Instance.GetDeviceSku()
            };
            return deviceInformation;
        }

        /// <summary>
        /// Builds a new case-insensitive set of the feature names in the access control list on
        /// every read. It is empty when the descriptor or its list is missing.
        /// </summary>
        private HashSet<string> FeatureNames
        {
            get
            {
                var securityDescriptor = SecurityDescriptorService.Instance.SecurityDescriptor;
                if ((securityDescriptor is null) || (securityDescriptor.AccessControlList == null))
                    return new HashSet<string>();
                return new HashSet<string>(securityDescriptor.AccessControlList.Select(x => x.Name), StringComparer.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// The result has two parts. The tool list and feature flags come from fixed lists on an
        /// older security-descriptor API, and from the access control list otherwise. The auth
        /// modes come from platform settings and the RequestAssistance permission. On server core,
        /// screen viewing is left out on both paths.
        /// </summary>
        private DeviceCapabilities GetDeviceCapabilities()
        {
            // This local shadows the tools field of the same name.
            var tools = new List<int>();
            var authModes = new List<ushort>();
            var toolFeatures = ToolFeatures.NONE;
            var isServerCore = VeltaLio.Auth.DeviceMode.Instance.IsServerCoreInstallation();
            Dictionary<string, int> dict = new Dictionary<string, int>();
            dict.Add(FeatureTypes.ScreenView.ToString(), (int)Tools.Reachability.ModuleId.ScreenViewer);
            dict.Add(FeatureTypes.WindowSession.ToString(), (int)Tools.Reachability.ModuleId.WindowSession);
            dict.Add(FeatureTypes.FileTransfer.ToString(), (int)Tools.Reachability.ModuleId.FileTransfer);
            if (!SecurityDescriptorService.Instance.IsSecurityDescriptorCompatibleApiVersion())
            {
                if (isServerCore)
                {
                    tools = new List<int>() { (int)Tools.Reachability.ModuleId.WindowSession, (int)Tools.Reachability.ModuleId.FileTransfer };
                    toolFeatures = ToolFeatures.FILE_TRANSFER | ToolFeatures.WINDOW_SESSION;
                }
                else
                {
                    tools = new List<int>() { (int)Tools.Reachability.ModuleId.ScreenViewer, (int)Tools.Reachability.ModuleId.FileTransfer, (int)Tools.Reachability.ModuleId.WindowSession };
                    toolFeatures = ToolFeatures.SCREEN_VIEW | ToolFeatures.SECURE_SCREEN_VIEW | ToolFeatures.REMOTE_CONTROL_MODE_SELECTION | ToolFeatures.READ_MODE | ToolFeatures.CONTROL_MODE | ToolFeatures.WINDOW_SESSION | ToolFeatures.FILE_TRANSFER;
                }
            }
            else
            {
                foreach (var item in dict)
                {
                    // On server core the screen viewer is skipped, even when the access control
                    // list grants it.
                    if (isServerCore && item.Value == (ushort)Tools.Reachability.ModuleId.ScreenViewer)
                        continue;

                    if (FeatureNames != null)
                    {
                        if (FeatureNames.Contains(item.Key))
                        {
                            tools.Add(item.Value);
                            if (item.Value == (ushort)Tools.Reachability.ModuleId.WindowSession)
                            {
                                toolFeatures |= ToolFeatures.WINDOW_SESSION;
                            }
                            else if (item.Value == (ushort)Tools.Reachability.ModuleId.FileTransfer)
                            {
                                toolFeatures |= ToolFeatures.FILE_TRANSFER;
                            }
                        }
                    }
                }
                // The screen-related flags below are granted one by one from the descriptor.
                // Remote-control mode selection is added only when both read and control mode are
                // granted.
                if (!isServerCore)
                {
                    if (SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(RemoteControlActions.ScreenView))
                    {
                        toolFeatures |= ToolFeatures.SCREEN_VIEW;
                    }
                    if (SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(RemoteControlActions.SecureScreenView))
                    {
                        toolFeatures |= ToolFeatures.SECURE_SCREEN_VIEW;
                    }
                    if (SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(RemoteControlActions.ReadMode))
                    {
                        toolFeatures |= ToolFeatures.READ_MODE;
                    }
                    if (SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(RemoteControlActions.ControlMode))
                    {
                        toolFeatures |= ToolFeatures.CONTROL_MODE;
                    }
                    // set both read and control mode enabled.
                    if (((toolFeatures & ToolFeatures.READ_MODE) == ToolFeatures.READ_MODE)
                        && ((toolFeatures & ToolFeatures.CONTROL_MODE) == ToolFeatures.CONTROL_MODE))
                    {
                        toolFeatures |= ToolFeatures.REMOTE_CONTROL_MODE_SELECTION;
                    }
                }
            }

            bool isSupportAttendedMode = true;

            // Attended mode is offered by default. On Linux it depends on a setting that defaults
            // to false.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                isSupportAttendedMode = SettingsDataContainer.Local.GetDefaultValueIfNotExists("SupportAttendedMode", false);
                Logger.LogInformation(
                    nameof(ApListener), nameof(GetDeviceCapabilities),
                    $"Linux SupportAttendedMode setting: {isSupportAttendedMode}");
            }

            if (isSupportAttendedMode)
            {
                authModes.Add((ushort)ConnectionMode.ATTENDED);
            }
            if (SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(ToolActions.RequestAssistance))
            {
                authModes.Add((ushort)ConnectionMode.UNATTENDED);
            }
            // The list is never left empty. For example, on Linux with the setting off and
            // RequestAssistance denied, UNATTENDED is still offered.
            if (authModes.Count == 0)
            {
                authModes.Add((ushort)ConnectionMode.UNATTENDED);
            }
            var deviceCapabilities = new DeviceCapabilities
            {
                Features = (long)toolFeatures,
                SupportedReachability = string.Empty,
                IsEmailBasedAuthentication = (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) && IsSupportEmailBasedAuthentication(authModes)
            };
            deviceCapabilities.SupportedTools.Tools.AddRange(tools);
            deviceCapabilities.SupportedAuthModes.AuthModes.AddRange(authModes);

            Logger.LogVerbose(nameof(ApListener), nameof(GetDeviceCapabilities), $"{nameof(deviceCapabilities.SupportedTools)}: {string.Join(",", deviceCapabilities.SupportedTools.Tools)}; " +
                $"{nameof(deviceCapabilities.SupportedAuthModes)}: {string.Join(",", deviceCapabilities.SupportedAuthModes.AuthModes)}; " +
                $"{nameof(deviceCapabilities.IsEmailBasedAuthentication)}: {deviceCapabilities.IsEmailBasedAuthentication}; " +
                $"{nameof(deviceCapabilities.Features)}: {deviceCapabilities.Features}");

            return deviceCapabilities;
        }

        /// <summary>
        /// Requires UNATTENDED among the modes. Server installations always qualify. Devices with
        /// the newer descriptor need AllowAnonymousSupport and corporate ownership, shared or
        /// dedicated. Other devices need shared corporate ownership and an allowed tenant.
        /// </summary>
        private bool IsSupportEmailBasedAuthentication(List<ushort> listAuthModes)
        {
            if (!listAuthModes.Any(x => x == (ushort)ConnectionMode.UNATTENDED))
            {
                return false;
            }

            if (VeltaLio.Auth.DeviceMode.Instance.IsServerInstallation())
            {
                Logger.LogInformation(nameof(ApListener), nameof(IsSupportEmailBasedAuthentication), $"Windows Server Desktop or Core: email-based authentication is supported.");
                return true;
            }
            else if (SecurityDescriptorService.Instance.IsUnattendedAdminAndGuestModeSupportCompatibility())
            {
                return SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor(ToolActions.AllowAnonymousSupport) &&
                    (VeltaLio.Auth.DeviceMode.Instance.DeviceOwnership == DeviceOwnershipType.CORPORATE_SHARED || VeltaLio.Auth.DeviceMode.Instance.DeviceOwnership == DeviceOwnershipType.CORPORATE_DEDICATED);
            }
            else
            {
                return (VeltaLio.Auth.DeviceMode.Instance.DeviceOwnership == DeviceOwnershipType.CORPORATE_SHARED)
                    && VeltaLio.Auth.Authenticator.Instance.IsTenantAllowed();
            }

        }

        /// <summary>
        /// Refreshes the stored troubleshooting snapshot: device information, capabilities,
        /// enrollment data and push channel. It runs after each open and reopen.
        /// </summary>
        private void UpdateTroubleshootingData()
        {
            var troubleshootingData = TroubleshootingDataContainer.Local;
            troubleshootingData.SetDeviceInfo(GetDeviceInformation());
            troubleshootingData.SetDeviceCapabilities(GetDeviceCapabilities());
            troubleshootingData.UpdateEnrollmentDataFromSettings();
            troubleshootingData.UpdatePushNotificationChannel();
        }

        /// <summary>
        /// Only logs; tools call this through their manager.
        /// </summary>
        private void Suspended()
        {
            Logger.Log("ApListener.Suspended", "DEBUG");
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the signal link and every manager. It neither changes state nor raises
        /// SessionReleased or ToolClosed. Exceptions are logged as critical and not rethrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (this.signalLink != null)
                {
                    this.signalLink.Dispose();
                    this.signalLink = null;
                }

                // Destroy tools
                if (tools != null)
                {
                    foreach (var tool in tools)
                    {
                        if (tools.TryRemove(tool.Key, out var clientToolManager))
                        {
                            clientToolManager.Dispose();
                        }
                    }
                    tools.Clear();
                    tools = null;
                }
            }
            catch (Exception e)
            {
                Logger.LogCritical(nameof(ApListener), nameof(Dispose), e);
            }
        }

        #endregion IDisposable
    }
}
