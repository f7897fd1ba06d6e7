using VeltaLio.Auth.SecurityDescriptor;
using VeltaLio.Configuration;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Tools.RemoteControl.Alerts;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using VeltaLio.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClipboardFormat = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard.ClipboardFormat;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// The remote control tool's state, its life cycle as a client tool and the routing of the
    /// messages the console sends to the handlers in the other parts of this class.
    /// </summary>
    public partial class RemoteControl : IRemoteControlClientTool
    {
        /// <summary>
        /// Settings key of the image quality level (an ExperienceController.QualityLevel).
        /// </summary>
        private const string ImageQualityLevelKey = "ImageQualityLevel";

        /// <summary>
        /// Feature id the console asks for (and the device revokes) for control of the device.
        /// </summary>
        private const long ControlFeatureId = 8L;

        private readonly ConcurrentDictionary<int, IDisplayDevice> displays = new ConcurrentDictionary<int, IDisplayDevice>();
        private readonly ConcurrentDictionary<int, ScreenStreamer> streamers = new ConcurrentDictionary<int, ScreenStreamer>();
        private readonly SemaphoreSlim displayChangeResetSemaphore = new SemaphoreSlim(1, 1);
        private readonly EventHandlerList handlers = new EventHandlerList();
        private readonly InputInjectionController inputInjectionController;
        private readonly IClientToolManager toolManager;
        private readonly DataEncoding clipboardEncoding = DataEncoding.UTF8;
        private readonly IEnumerable<ImageEncoding> supportedEncodings;
        private IDisplayCapture displayCapture;
        private IInput inputInjector;
        private IImaging imaging;
        private RequestFeatureRequest featureRequest;
        private ScreenStreamer activeScreenStreamer;
        private int currentDisplayID;
        private string generatedPIN;
        private bool bResumeTriggered;
        private string linkDownSessionHandle;
        private bool consoleInitiatedResolutionChange;

        /// <summary>
        /// Takes the displays the capture lists and selects the first codec the tool supports. On
        /// a new session the consent state of an earlier one is dropped.
        /// </summary>
        private RemoteControl(IClientToolManager toolManager, IEnvironment environment, IDisplayCapture displayCapture, IInput input)
        {
            this.toolManager = toolManager;
            Environment = environment;
            this.displayCapture = displayCapture;
            inputInjector = input;
            imaging = new Imaging();
            inputInjectionController = new InputInjectionController(input, GetAllDisplaysBounds);

            if (!ClientPolicyInformation.IsSameSessionHandle)
            {
                RemoteControlState = RemoteControlState.View;
                RemoteControlMode = RemoteControlMode.None;
            }

            if (displayCapture.GetDisplays(out IEnumerable<IDisplayDevice> devices) == Result.Ok)
            {
                foreach (var device in devices)
                {
                    displays.TryAdd(device.Id, device);
                }
            }
            currentDisplayID = GetActiveDisplay()?.Id ?? 0;
            imaging.GetSupportedEncodings(GetActiveDisplay(), out supportedEncodings);
            SetCodec(GetSupportedCodecs().First());

            displayCapture.DisplayChanged += OnDisplayChanged;
            displayCapture.CursorTypeChanged += OnCursorTypeChanged;
            displayCapture.DisplaySettingChanged += OnDisplaySettingChanged;
            if (input.Clipboard != null)
            {
                input.Clipboard.Event += OnClipboardCopyEvent;
                input.Clipboard.RegisterClipboardCopyEvents();
            }
        }

        /// <summary>
        /// Registers the tool's factory under the remote control module id. The capture and input
        /// factories are called for each tool instance.
        /// </summary>
        public static void Register(IEnvironment environment, Func<IDisplayCapture> displayCapture, Func<IInput> input)
        {
            ClientToolFactory.Register(
                ModuleIdentifiers.DevRemoteControl,
                (IClientToolManager m) => new RemoteControl(m, environment, displayCapture(), input()));
        }

        #region Properties

        public IEnvironment Environment { get; }

        public string SessionHandle => toolManager?.SessionHandle;

        public ushort ModuleId => toolManager?.ModuleId ?? 0;

        public bool IsActive => toolManager?.IsActive ?? false;

        /// <summary>
        /// The last capability the console applied.
        /// </summary>
        public string ApplyCapabilityXml { get; private set; }

        public bool IsRecordAllowed { get; set; }

        public bool IsSnapshotAllowed { get; set; }

        public bool IsClipboardAllowed { get; set; }

        public bool IsClipboardSupported { get; set; }

        public AlertType RemoteControlAlert { get; set; }

        /// <summary>
        /// Kept with the client policy, where the agent reads the pending elevation by name.
        /// </summary>
        public ElevateRequestType RemoteControlElevateType
        {
            get => Enum.TryParse(ClientPolicyInformation.RemoteControlElevateType, out ElevateRequestType type) ? type : ElevateRequestType.None;
            set => ClientPolicyInformation.RemoteControlElevateType = value.ToString();
        }

        /// <summary>
        /// Kept in the settings, so the mode of a session outlives a reconnect.
        /// </summary>
        public RemoteControlMode RemoteControlMode
        {
            get => SettingsDataContainer.Local.GetValue<RemoteControlMode>(nameof(RemoteControlMode));
            set => SettingsDataContainer.Local.SetValue(nameof(RemoteControlMode), value);
        }

        /// <summary>
        /// Kept in the settings, so control granted in a session outlives a reconnect.
        /// </summary>
        public RemoteControlState RemoteControlState
        {
            get => SettingsDataContainer.Local.GetValue<RemoteControlState>(nameof(RemoteControlState));
            set => SettingsDataContainer.Local.SetValue(nameof(RemoteControlState), value);
        }

        public List<ClipboardFormat> ClipboardSupportedFormats { get; set; }

        /// <summary>
        /// The enabled-features of the device's security policy block (RemoteControlActions bits).
        /// </summary>
        public long EnabledFeatures { get; set; }

        #endregion

        #region Events

        public event EventHandler StateChanged
        {
            add => handlers.AddHandler(STATE_CHANGED_EVENT, value);
            remove => handlers.RemoveHandler(STATE_CHANGED_EVENT, value);
        }

        public event EventHandler<NotifyEventArgs> Event
        {
            add => handlers.AddHandler(NOTIFY_EVENT, value);
            remove => handlers.RemoveHandler(NOTIFY_EVENT, value);
        }

        public event EventHandler<StreamingEventArgs> StreamingStateChanged
        {
            add => handlers.AddHandler(STREAMING_STATE_CHANGED_EVENT, value);
            remove => handlers.RemoveHandler(STREAMING_STATE_CHANGED_EVENT, value);
        }

        public event EventHandler<ElevateRequestEventArgs> ElevateRequestEvent
        {
            add => handlers.AddHandler(ELEVATE_FEATURE_EVENT, value);
            remove => handlers.RemoveHandler(ELEVATE_FEATURE_EVENT, value);
        }

        public event EventHandler<AlertUpdateEventArgs> AlertUpdateEvent
        {
            add => handlers.AddHandler(ALERT_UPDATE_EVENT, value);
            remove => handlers.RemoveHandler(ALERT_UPDATE_EVENT, value);
        }

        /// <summary>
        /// Raised for each frame acknowledgement of the console.
        /// </summary>
        internal event Action<ImageFramePostAck> ImageAckReceived;

        /// <summary>
        /// Subscriber exceptions are logged, so they cannot break the handler that raises them.
        /// </summary>
        private void NotifyEvent(int eventId)
        {
            try
            {
                (handlers[NOTIFY_EVENT] as EventHandler<NotifyEventArgs>)?.Invoke(this, new NotifyEventArgs(ModuleId, eventId));
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(NotifyEvent), ex);
            }
        }

        private void NotifyStateChanged()
        {
            try
            {
                (handlers[STATE_CHANGED_EVENT] as EventHandler)?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(NotifyStateChanged), ex);
            }
        }

        private void NotifyElevateRequestEvent(int referenceId, int type)
        {
            try
            {
                (handlers[ELEVATE_FEATURE_EVENT] as EventHandler<ElevateRequestEventArgs>)?.Invoke(this, new ElevateRequestEventArgs(ModuleId, referenceId, type));
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(NotifyElevateRequestEvent), ex);
            }
        }

        private void NotifyAlertUpdateEvent(AlertType alert)
        {
            try
            {
                (handlers[ALERT_UPDATE_EVENT] as EventHandler<AlertUpdateEventArgs>)?.Invoke(this, new AlertUpdateEventArgs(ModuleId, alert));
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(NotifyAlertUpdateEvent), ex);
            }
        }

        #endregion

        #region Features

        /// <summary>
        /// View and control follow the RemoteView and RemoteControl bits of the policy's features.
        /// </summary>
        public RemoteControlMode GetRemoteControlMode(long featureId)
        {
            var features = (RemoteControlActions)featureId;
            var mode = RemoteControlMode.None;
            if (features.HasFlag(RemoteControlActions.RemoteView))
            {
                mode |= RemoteControlMode.RemoteViewOnly;
            }
            if (features.HasFlag(RemoteControlActions.RemoteControl))
            {
                mode |= RemoteControlMode.RemoteControlOnly;
            }
            return mode;
        }

        /// <summary>
        /// The console asks for control by its feature id, and for record, snapshot and clipboard
        /// by their RemoteControlActions bits. Any other id is no elevation.
        /// </summary>
        public ElevateRequestType GetRequestedFeatureType(long featureId)
        {
            switch (featureId)
            {
                case ControlFeatureId:
                    return ElevateRequestType.RequestControl;
                case (long)RemoteControlActions.Record:
                    return ElevateRequestType.RecordRequest;
                case (long)RemoteControlActions.Snapshot:
                    return ElevateRequestType.SnapshotRequest;
                case (long)RemoteControlActions.Clipboard:
                    return ElevateRequestType.ClipboardRequest;
                default:
                    return ElevateRequestType.None;
            }
        }

        public bool IsAppShortcutsFeatureEnabled() => ((RemoteControlActions)EnabledFeatures).HasFlag(RemoteControlActions.Shortcuts);

        public bool IsWhiteBoardFeatureEnabled() => ((RemoteControlActions)EnabledFeatures).HasFlag(RemoteControlActions.WhiteBoard);

        #endregion

        #region Sending

        public async Task<bool> SendAlertAsync(int alertCode)
        {
            return toolManager != null && await toolManager.SendAlertCodeAsync(alertCode).SuppressContextFlow();
        }

        public async Task<bool> SendAlertInMessageAsync(int alertCode)
        {
            return toolManager != null && await toolManager.SendAlertCodeInMessageAsync(alertCode).SuppressContextFlow();
        }

        public async Task<bool> SendSignalAsync(SignalMessage signalMessage)
        {
            return toolManager != null && await toolManager.SendSignalAsync(signalMessage).SuppressContextFlow();
        }

        /// <summary>
        /// A desktop switch (such as to the secure desktop) interrupts the capture; the console is
        /// told with a display capture alert.
        /// </summary>
        public void SendAlertCodeforDesktopSwitch()
        {
            _ = SendAdminAlert(AlertType.DISPLAY_CAPTURE_ALERT, AlertCode.ERROR, null);
        }

        #endregion

        #region IClientTool

        /// <summary>
        /// This is async void, so the link's reader does not wait for the handlers. Exceptions are
        /// logged here, so none reaches the caller's context.
        /// </summary>
        public async void OnMessageReceived(BearerMessage msg)
        {
            try
            {
                Logger.LogVerbose(nameof(RemoteControl), nameof(OnMessageReceived), $"{(RemoteControlClassID)msg.ClassID} {msg.MessageType}");
                switch ((RemoteControlClassID)msg.ClassID)
                {
                    case RemoteControlClassID.FEATURE_CAPABILITY:
                        await HandleFeatureCapability(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.APPLYCAPABILITY:
                        await HandleApplyCapability(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.SECURITY_POLICY:
                        await HandleSecurityPolicy(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.REQUEST_FEATURE:
                        await HandleRequestAuthOtherModes(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.ALERT:
                        HandleAlert(msg);
                        break;
                    case RemoteControlClassID.START_STREAMING:
                        await HandleStartStreaming(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.STOP_STREAMING:
                        await HandleStopStreaming(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.PAUSE_STREAMING:
                    case RemoteControlClassID.RESUME_STREAMING:
                        await HandlePauseResume(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.SWITCH_DISPLAY:
                        await HandleSwitchDisplay(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.RESET_STREAMING:
                        await HandleResetStreaming(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.IMAGE_FRAME:
                        HandleImageFrame(msg);
                        break;
                    case RemoteControlClassID.IMAGE_FRAME_ACK:
                        OnImageAckReceived((ImageFramePostAck)msg);
                        break;
                    case RemoteControlClassID.CLIPBOARD_MESSAGE:
                        HandleClipboardMessage(msg);
                        break;
                    case RemoteControlClassID.TIME_SYNC:
                        await HandleTimeSync(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.MOUSE:
                        await ProcessMouseEventAsync(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.VIRTUAL_KEY:
                    case RemoteControlClassID.SPECIAL_KEY:
                        await HandleVirtualKey(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.SET_KEY_CODES:
                        await HandleSetKeyCodes(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.GET_KEYBOARD_LAYOUT_MAPPING:
                        await HandleGetKeyboardLayoutMapping(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.SCROLL:
                        await HandleScroll(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.CLICK_AND_HOLD:
                    case RemoteControlClassID.GESTURE:
                    case RemoteControlClassID.COORDINATE:
                    case RemoteControlClassID.COORDINATE_EX:
                        await HandleTouch(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.GET_DISPLAYS:
                        await HandleGetDisplays(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.SCREEN_PREVIEW_CONTROL:
                        await HandleScreenPreviewControl(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.OPTIMIZE_STREAMING:
                        await HandleOptimizeStreaming(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.DISPLAY_SETTINGS:
                        await HandleDisplaySettings(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.CURTAIN_MODE:
                        await HandleCurtainMode(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.DEVICE_EXTENSION:
                        await HandleDeviceExtension(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.UNINSTALL_APPLICATION:
                        await HandleUninstallApplication(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.EXECUTE_APP:
                        await HandleExecuteApplication(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.OPEN_APP:
                        await HandleOpenApplication(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.SNAPSHOT:
                        await HandleSnapshot(msg).SuppressContextFlow();
                        break;
                    case RemoteControlClassID.WHITEBOARD:
                    case RemoteControlClassID.WHITEBOARD_CIRCLE:
                    case RemoteControlClassID.WHITEBOARD_RECT:
                    case RemoteControlClassID.WHITEBOARD_FREEHANDTYPE:
                    case RemoteControlClassID.WHITEBOARD_IMAGE:
                    case RemoteControlClassID.WHITEBOARD_DRAWIMAGE:
                        HandleWhiteBoard(msg);
                        break;
                    case RemoteControlClassID.PING:
                        await HandlePing(msg).SuppressContextFlow();
                        break;
                    default:
                        Logger.LogWarning(nameof(RemoteControl), nameof(OnMessageReceived), $"Not handled: {(RemoteControlClassID)msg.ClassID} {msg.MessageType}");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(OnMessageReceived), ex);
            }
        }

        /// <summary>
        /// The session handle is kept, so that the pause state is replayed on link up only within
        /// the same session.
        /// </summary>
        public void OnLinkDown()
        {
            Logger.Log($"{nameof(RemoteControl)}.{nameof(OnLinkDown)}", "DEBUG");
            linkDownSessionHandle = ClientPolicyInformation.SessionHandle;
            NotifyStateChanged();
            NotifyEvent(RemoteControlEventIds.LinkDown);
        }

        public async void OnLinkUp()
        {
            Logger.Log($"{nameof(RemoteControl)}.{nameof(OnLinkUp)}", "DEBUG");
            NotifyStateChanged();
            NotifyEvent(RemoteControlEventIds.LinkUp);
            try
            {
                await SendCurrentPauseOrResumeState(currentDisplayID).SuppressContextFlow();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(OnLinkUp), ex);
            }
        }

        /// <summary>
        /// Streaming ends with the tool, and keys the technician held are let go; the rest is
        /// released by Dispose.
        /// </summary>
        public void OnClose()
        {
            Logger.Log($"{nameof(RemoteControl)}.{nameof(OnClose)}", "DEBUG");
            DisposeStreamers();
            inputInjector?.Keyboard?.ResetKeyboard();
        }

        #endregion

        #region Handlers

        private async Task HandleFeatureCapability(BearerMessage msg)
        {
            if (msg.MessageType == BearerMsgType.REQUEST)
            {
                var response = new FeatureCapabilityResponse((FeatureCapabilityRequest)msg);
                response.capabilityList.Data = VeltaLio.Serialization.Xml.Serialize<FeatureCapability>(GetFeatureCapability());
                await SendAsync(response).SuppressContextFlow();
            }
        }

        /// <summary>
        /// The console's capability settles clipboard support, the codec parameters and the codec:
        /// the first of its codecs the tool supports.
        /// </summary>
        private async Task HandleApplyCapability(BearerMessage msg)
        {
            var request = msg as ApplyCapabilityRequest;
            var xml = request?.Capabilities ?? (msg as ApplyCapabilityPost)?.Capabilities?.Data;
            var accepted = false;
            try
            {
                var capability = FeatureCapability.Parse(xml);
                ApplyCapabilityXml = xml;
                ValidateClipboardSupport(capability);
                SetCodecInfo(capability.rc.codecInfo);
                accepted = capability.rc.codecs.items.Count == 0 || capability.rc.codecs.items.Any(SetCodec);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(HandleApplyCapability), ex);
            }

            if (request != null)
            {
                var response = new ApplyCapabilityResponse(request) { ResponseCode = accepted ? ApplyCapabilityResponseCode.Accepted : ApplyCapabilityResponseCode.Rejected };
                await SendAsync(response).SuppressContextFlow();
            }
        }

        private async Task HandleStartStreaming(BearerMessage msg)
        {
            if (msg.MessageType == BearerMsgType.REQUEST)
            {
                var request = (StartStreamingRequest)msg;
                var response = new StartStreamingResponse(request);
                response.Status = await StartStreamingAsync(request.DisplayId).SuppressContextFlow() ? ResponseCode.ACCEPTED : ResponseCode.REJECTED;
                await SendAsync(response).SuppressContextFlow();
            }
        }

        private async Task HandleStopStreaming(BearerMessage msg)
        {
            if (msg.MessageType == BearerMsgType.REQUEST)
            {
                var request = (StopStreamingRequest)msg;
                var response = new StopStreamingResponse(request) { Status = ResponseCode.REJECTED };
                var streamer = GetScreenStreamer(request.DisplayId);
                if (streamer != null)
                {
                    await streamer.StopAsync().SuppressContextFlow();
                    response.Status = ResponseCode.ACCEPTED;
                }
                await SendAsync(response).SuppressContextFlow();
            }
        }

        /// <summary>
        /// The console pauses or resumes a display by request or post; a response is the console's
        /// answer to the device's own pause or resume and needs nothing.
        /// </summary>
        private async Task HandlePauseResume(BearerMessage msg)
        {
            var pause = msg.ClassID == (byte)RemoteControlClassID.PAUSE_STREAMING;
            int displayId;
            switch (msg)
            {
                case PauseStreamingRequest r: displayId = r.DisplayId; break;
                case PauseStreamingPost p: displayId = p.DisplayId; break;
                case ResumeStreamingRequest r: displayId = r.DisplayId; break;
                case ResumeStreamingPost p: displayId = p.DisplayId; break;
                default: return;
            }

            var streamer = GetScreenStreamer(displayId);
            var done = (pause ? streamer?.Pause() : streamer?.Resume()) ?? false;
            NotifyEvent(pause ? RemoteControlEventIds.Pause : RemoteControlEventIds.Resume);
            var code = done ? ResponseCode.ACCEPTED : ResponseCode.REJECTED;
            if (msg is PauseStreamingRequest pauseRequest)
            {
                await SendAsync(new PauseStreamingResponse(pauseRequest) { Response = code }).SuppressContextFlow();
            }
            else if (msg is ResumeStreamingRequest resumeRequest)
            {
                await SendAsync(new ResumeStreamingResponse(resumeRequest) { Response = code }).SuppressContextFlow();
            }
        }

        /// <summary>
        /// The display streamed so far stops, and the requested one streams instead.
        /// </summary>
        private async Task HandleSwitchDisplay(BearerMessage msg)
        {
            if (msg.MessageType == BearerMsgType.REQUEST)
            {
                var request = (SwitchDisplayRequest)msg;
                var response = new SwitchDisplayResponse(request);
                if (displays.ContainsKey(request.Device))
                {
                    var previous = GetScreenStreamer(currentDisplayID);
                    if (request.Device != currentDisplayID && previous != null)
                    {
                        await previous.StopAsync().SuppressContextFlow();
                    }
                    response.Accepted = await StartStreamingAsync(request.Device).SuppressContextFlow();
                }
                await SendAsync(response).SuppressContextFlow();
            }
        }

        /// <summary>
        /// The display becomes the active one, and its streamer starts with the saved image quality
        /// applied to the codec parameters. Returns whether it streams.
        /// </summary>
        private async Task<bool> StartStreamingAsync(int displayId)
        {
            var streamer = GetScreenStreamer(displayId, true);
            if (streamer == null)
            {
                Logger.LogError(nameof(RemoteControl), nameof(StartStreamingAsync), $"No display {displayId}");
                return false;
            }

            foreach (var display in displays.Values)
            {
                if (display.Id == displayId && !display.IsActive())
                {
                    display.SetAsActive();
                    displayCapture.DisplayDeviceActivated(display);
                }
                else if (display.Id != displayId && display.IsActive())
                {
                    display.SetAsInactive();
                    displayCapture.DisplayDeviceDeactivated(display);
                }
            }
            currentDisplayID = displayId;
            activeScreenStreamer = streamer;

            var quality = SettingsDataContainer.Local.GetDefaultValueIfNotExists(ImageQualityLevelKey, (byte)0);
            UpdateCodecParametersBasedOnImageLevel(quality, displays[displayId].Bounds.Width, displays[displayId].Bounds.Height);
            streamer.SetImageQuality(quality);
            await streamer.StartAsync().SuppressContextFlow();
            NotifyEvent(RemoteControlEventIds.StartStreaming);
            return streamer.IsStreaming();
        }

        private async void OnCursorTypeChanged(object sender, CursorTypeChangedEventArgs e)
        {
            await SendAsync(new CursorChangedPost { Cursor = e.CursorType, X = e.CursorPoint.X, Y = e.CursorPoint.Y }).SuppressContextFlow();
        }

        /// <summary>
        /// A copy made on the device goes to the agent's user interface, which sends it on through
        /// SendClipboardData.
        /// </summary>
        private void OnClipboardCopyEvent(ClipboardDataObject data)
        {
            ClipboardEvent.RaiseEvent(data);
        }

        #endregion
    }
}
