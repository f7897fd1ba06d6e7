/*
 * Connects the device-side remote support session to a local presentation UI. Session manager,
 * authenticator, HTTP proxy and tool events become JMessage actions on a presentation channel, and
 * UI replies come back as consent decisions, PINs and proxy credentials. Init wires the handlers
 * from the constructor and starts a device-info check. The three tool fields, the per-tool
 * authentication flags and the LastNotification triple are shared state: tool-created events fill
 * them, prompts and elevate requests set them, tool-closed and session-end events clear them, and
 * GetMasterData reads them for the UI. Enrollment, registration, unenrollment and push-handle
 * updates go through the injected enroller and keep values in SettingsDataContainer.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using VeltaLio.Device;
using VeltaLio.Device.Sys;
using VeltaLio.Auth;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using VeltaLio.Diagnostics;
using VeltaLio.Diagnostics.Audit;
using VeltaLio.Serialization;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Configuration;
using VeltaLio.Security;
using VeltaLio.Tools;
using VeltaLio.Tools.Messages;
using VeltaLio.Device.Tools;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecInfo;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using VeltaLio.Tools.ProtocolStack;

using VeltaLio.Application.Communication;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Application.Localization;
using VeltaLio.Application.Communication.Messages;
using VeltaLio.Configuration.Troubleshooting;
using GetMessage = VeltaLio.Tools.Messages.GetMessage;

namespace VeltaLio.Application.Agent
{
    /// <summary>
    /// Subclasses must supply the presentation channel, in both a synchronous and an asynchronous
    /// form, plus handlers for whiteboard, clipboard, log status, eligibility, audit UI events and
    /// push-handle acquisition. ShowInteractiveUI, WakeUpDisplay, DisposeWhiteboard,
    /// SelfAppUninstall and the state hooks are virtual. In this base class they only log, do
    /// nothing, or return false or 0.
    /// </summary>
    public abstract class DeviceController : IDeviceController
    {

        /// <summary>
        /// The product name, also used to find the product's uninstall entry.
        /// </summary>
        protected const string PRODUCT_NAME = "Assist";

        private IEnroller enroller;
        private IEnrollmentInfo enrollmentInfo;
        /// <summary>
        /// Init checks enrollmentInfo and enroller for null but not this client. It is used only by
        /// OnGenerateClientSecret, whose catch turns any failure into a false result.
        /// </summary>
        private IAnchorClient anchorClient;
        /// <summary>
        /// Built in Init over the enrollment info and the current environment. It is the source of
        /// connection calls, session state, connected tools and the device data shown by
        /// GetMasterData.
        /// </summary>
        private ToolsController controller;

        /// <summary>
        /// Live tool handles. The first ToolCreated for each module sets them, and ToolClosed or a
        /// session state of NONE sets them back to null. A null field is read as "tool not in
        /// session" by GetMasterData, OnUserPrompt and the UI-closing checks in ToolClosed.
        /// </summary>
        protected IRemoteControlClientTool rc_tool;
        protected IClientTool fm_tool;
        protected IClientTool rs_tool;

        /// <summary>
        /// Per-tool authentication flags. They start at the unattended-mode value, become true when
        /// the user allows that tool's prompt or when initial authentication is already complete at
        /// tool creation, and reset to false when the tool closes.
        /// </summary>
        private bool rc_isauthenticated;
        private bool fm_isauthenticated;
        private bool rs_isauthenticated;
        /// <summary>
        /// Raised while a proxy credential prompt is outstanding, so GetMasterData can report the
        /// prompt and its reference id. Only a UI reply with credentials lowers them again.
        /// </summary>
        private bool showProxy = false;
        private int proxyReferenceId = 0;

        /// <summary>
        /// Static counters shared by every instance, used only in log lines. An unregister that
        /// finds no subscription resets the counter to zero instead of decrementing it.
        /// </summary>
        private static int RegisterEventLoggerForUICount;
        private static int RegisterEventLoggerForCPCount;

        /// <summary>
        /// The pending notification: its type (or elevate type), the JMessage sequence number used
        /// as its reference id, and the module that raised it. Zero in the type and reference means
        /// nothing is pending.
        /// </summary>
        public int LastNotification { get; set; }
        public int LastNotificationReferenceId { get; set; }
        public ushort LastNotificationModuleId { get; set; }

        public bool IsInSession
        {
            get
            {
                // A null controller or a null tool list makes the lifted comparison false, so no
                // controller reads as not in session.
                return controller?.GetConnectedTools()?.Count() > 0;
            }
        }


        public bool IsToolSuspend
        {
            get
            {
                // A null controller compares as not equal, so this reads false before a controller
                // exists.
                return controller?.State == SessionManagerState.SUSPENDED;
            }
        }

        /// <summary>
        /// OnSessionManagerStateChanged writes each state the session manager reports here, with
        /// NONE used when the sender is not a SessionManager.
        /// </summary>
        public SessionManagerState SessionState { get; set; }

        /// <summary>
        /// Init rejects a null enrollmentInfo, so this reads the injected object directly.
        /// </summary>
        public bool IsEnrolled => enrollmentInfo.IsEnrolled;

        protected DeviceController(IEnrollmentInfo enrollmentInfo, IEnroller enroller, IAnchorClient anchorClient)
        {
            // Init is virtual and called from the constructor, so an override runs before the
            // subclass constructor body, while the subclass's own fields still hold their
            // defaults.
            Init(enrollmentInfo, enroller, anchorClient);
        }

        protected abstract void OnWhiteBoardEvent(WhiteboardInfo obj);
        protected abstract void OnLogHelperUpdateLogStatus(bool isDebugEnabled, string logEnableTime);
        /// <summary>
        /// Callers treat a null or closed channel as "no UI". They then log, return a default
        /// decision, or skip the message.
        /// </summary>
        protected abstract Task<IChannelWaitable<JMessage>> GetPresentationClientAsync(int timeout);
        protected abstract IChannelWaitable<JMessage> GetPresentationClient();
        /// <summary>
        /// Bound to Authenticator.EligibilityPrompt in Init, and its return value is handed back to
        /// the authenticator as the decision.
        /// </summary>
        protected abstract ModalDialogResponse OnEligibilityPrompt(object sender, ushort e);
        protected abstract void OnAuditLogRecordEventForUI(EventRecord eventRecord);
        protected abstract void OnClipboardEventEvent(ClipboardDataObject obj);
        public abstract Task<bool> AcquirePushNotificationHandleAsync();

        protected virtual void Init(IEnrollmentInfo enrollmentInfo, IEnroller enroller, IAnchorClient anchorClient)
        {
            if (enrollmentInfo == null)
                throw new ArgumentNullException("enrollmentInfo", "EnrollmentInfo cannot be null");

            if (enroller == null)
                throw new ArgumentNullException("enroller", "Enroller cannot be null");

            this.enroller = enroller;
            this.enrollmentInfo = enrollmentInfo;
            this.anchorClient = anchorClient;

            // Lets the auth layer ask the UI whether this is a first run, through
            // GetIsFirstRunAsync.
            AuthProperties.GetIsFirstRunFuncAsync = GetIsFirstRunAsync;
            controller = new ToolsController(new DeviceObject(this.enrollmentInfo, Services.Environment.GetEnvironment()));

            // Session manager and controller handlers are attached only when a session manager
            // exists. These subscriptions are what drive all later tool and session state changes
            // here.
            if (controller != null && controller.SessionManager != null)
            {
                controller.SessionManager.ToolCreated += OnSessionManagerToolCreated;
                controller.SessionManager.ToolClosed += OnSessionManagerToolClosed;
                controller.SessionManager.StateChanged += OnSessionManagerStateChanged;
                controller.SessionManager.SessionMessageReceived += OnSessionManagerMessageReceived;
                controller.SessionHandleStatus += OnToolsControllerSessionHandleStatus;
            }

            // These are singleton events. Each controller instance adds its own handlers, and
            // nothing here removes them.
            Authenticator.Instance.GenerateClientSecret += OnGenerateClientSecret;
            Authenticator.Instance.UserPrompt += OnUserPrompt;
            Authenticator.Instance.SessionAuthenticated += OnSessionAuthenticated;
            Authenticator.Instance.EligibilityPrompt += OnEligibilityPrompt;
            Http.ProxyAuthenticationRequired += OnHttpProxyAuthenticationRequired;
            // All three tool flags start equal to the unattended-mode setting, before any prompt
            // has run.
            this.fm_isauthenticated = this.rs_isauthenticated = this.rc_isauthenticated = AuthProperties.GetIsUnAttendedMode();

            WhiteBoardEvent.Event += OnWhiteBoardEvent;
            ClipboardEvent.Event += OnClipboardEventEvent;
            // Removing the handler before adding it keeps it from being attached twice to the
            // LogHelper singleton if Init runs again on the same instance.
            LogHelper.Instance.LogStatusUpdated -= OnLogHelperUpdateLogStatus;
            LogHelper.Instance.LogStatusUpdated += OnLogHelperUpdateLogStatus;

            Logger.LogVerbose("DeviceController", "DeviceController", "Auto upgrade check, IsDeviceInfoUpdated = " + SettingsDataContainer.Local.GetValue<bool>("DeviceInfoUpdated").ToString() + " IsEnrolled = " + SettingsDataContainer.Local.GetValue<bool>("IsEnrolled").ToString());
            // UpdateDeviceInfoAsync is async void, so Init returns before the enroller's
            // device-info check completes.
            UpdateDeviceInfoAsync();
        }

        public void ReloadEnrollmentInfo()
        {
            Logger.LogInformation("DeviceController", "ReloadEnrollmentInfo", "Reloading EnrollmentInfo");
            try
            {
                // A reload failure is logged and swallowed. IsEnrolled then keeps whatever value
                // the object still holds.
                enrollmentInfo.Reload();
                Logger.LogInformation("DeviceController", "ReloadEnrollmentInfo", "EnrollmentInfo : " + enrollmentInfo.IsEnrolled.ToString());
            }
            catch (Exception e)
            {
                Logger.LogError("DeviceController", "ReloadEnrollmentInfo", e.Message);
            }
        }




        /// <summary>
        /// Blocks the thread raising the HTTP event on GetAwaiter().GetResult() for up to 900000 ms
        /// (15 minutes) while the UI collects credentials.
        /// </summary>
        private void OnHttpProxyAuthenticationRequired(object sender, ProxyAuthenticationRequiredEventArgs e)
        {
            Logger.LogInformation("DeviceController", "OnHttpProxyAuthenticationRequired", "");

            JMessage request = new JMessage();
            request.Action = "view.ui.proxy";
            // The flag and reference id are set before the UI is shown, so a GetMasterData call
            // made during the prompt already sees the pending proxy request.
            showProxy = true;
            proxyReferenceId = request.SequenceNumber;

            JMessage response = null;
            ShowInteractiveUI();

            var client = GetPresentationClient();
            if (client != null)
                response = client.SendWaitAsync(request, 900000).GetAwaiter().GetResult();

            // With no channel or no reply, e keeps its credentials unset and both proxy fields
            // stay raised.
            if (response != null)
            {
                ProxyCredential credential = response.GetData<ProxyCredential>();
                e.UserName = credential.UserName;
                e.Password = credential.Password;

                // The credentials are also applied to the process-wide web proxy, not only to this
                // event's arguments.
                Net.Proxy.SetWebProxyCredentials(e.UserName, e.Password);
                showProxy = false;
                proxyReferenceId = 0;
            }
        }

        public VeltaLio.Net.Pipes.EnrollmentInfo GetEnrollmentInfo()
        {
            // ConnectionType comes from the AuthenticationMode setting. The other fields come from
            // the enrollment info.
            return new VeltaLio.Net.Pipes.EnrollmentInfo()
            {
                AnchorUrl = EnrollmentInfo.AnchorUrl,
                ConnectionType = SettingsDataContainer.Local.GetValue<int>("AuthenticationMode"),
                DeviceOwnership = EnrollmentInfo.DeviceOwnership,
                IsEnrolled = EnrollmentInfo.IsEnrolled,
                TenantId = EnrollmentInfo.TenantId
            };
        }

        public EnrollmentStatus GetEnrollmentStatus()
        {
            // Only two outcomes are possible: Failed when not enrolled, Success otherwise.
            if (!enrollmentInfo.IsEnrolled)
                return EnrollmentStatus.Failed;

            return EnrollmentStatus.Success;
        }

        /// <summary>
        /// Returns true only after the anchor server accepts the PIN for this module and session
        /// handle, and only then is AuthProperties.PIN replaced. An exception or a false result
        /// returns false and leaves the previous PIN.
        /// </summary>
        private bool OnGenerateClientSecret(object sender, GenerateClientSecretEventArgs e)
        {
            try
            {
                var randomNumberBytes = CryptoService.GenerateRandom(4);
                // ToUInt16 reads the first two of the four random bytes, giving 0 to 65535. D4
                // pads to at least four digits and Substring keeps the first four. For example, 42
                // gives "0042" and 65535 gives "6553".
                var pin = $"{BitConverter.ToUInt16(randomNumberBytes, 0),0:D4}".Substring(0, 4);

                // .Result blocks the authenticator's event thread until the anchor server replies.
                if (anchorClient.SetSessionAuthTokenAsync(enrollmentInfo.AnchorUrl, enrollmentInfo.Uuid, enrollmentInfo.Key, 4, pin, (int)e.ModuleId, e.SessionHandle).Result)
                {
                    AuthProperties.PIN = pin;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DeviceController", "OnGenerateClientSecret", ex);
            }

            return false;
        }


        /// <summary>
        /// Answers AuthProperties' first-run question. It returns false on Linux without asking. It
        /// returns true when the channel is unavailable or anything throws. Otherwise it returns
        /// true unless the UI reports a status other than Success.
        /// </summary>
        private async Task<bool> GetIsFirstRunAsync()
        {
            try
            {
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                    return false;

                var jRequest = new JMessage()
                {
                    Action = "isfirstrun"
                };

                Logger.LogInformation(nameof(DeviceController), nameof(GetIsFirstRunAsync), $"Request: {jRequest}");

                ShowInteractiveUI();
                // Both the channel wait and the request wait are bounded to 60000 ms.
                var presentationClient = await GetPresentationClientAsync(60000).SuppressContextFlow();

                if (presentationClient != null)
                {
                    var jResponse = await presentationClient.SendWaitAsync(jRequest, 60000).SuppressContextFlow();
                    Logger.LogInformation(nameof(DeviceController), nameof(GetIsFirstRunAsync), $"Request: {jRequest}, Response: {jResponse}");
                    // A missing response or a missing status counts as Success, so only an
                    // explicit non-success status gives false.
                    return (jResponse?.GetData<VeltaLio.Net.Pipes.ActionStatus>()?.Status ?? StatusResults.Success) == StatusResults.Success;
                }

                Logger.LogError(nameof(DeviceController), nameof(GetIsFirstRunAsync), "client null!");

                return true;
            }
            catch (Exception e)
            {
                Logger.LogCritical(nameof(DeviceController), nameof(GetIsFirstRunAsync), e);
                return true;
            }
        }

        public void RevokeRemoteControl()
        {
            // Sends a negative elevate response for screen sharing to the remote control tool. It
            // does nothing when rc_tool is null.
            ElevateFeatureResponse((int)RemoteControlJMessageFeatures.ScreenSharing, false);
        }

        /// <summary>
        /// Shows a PIN or consent view and turns the UI's reply into the authenticator's decision.
        /// It blocks on .Result for the channel, and for the reply up to 900000 ms on modal
        /// prompts.
        /// </summary>
        private ModalDialogResponse OnUserPrompt(object sender, UserPromptEventArgs e)
        {
            Logger.LogInformation(
                "DeviceController",
                "OnUserPrompt",
                string.Format("ModuleId: {0}, NotificationType: {1}, IsModal: {2}",
                    e.ModuleId.ToString("X"), e.NotificationType, e.IsModal));

            // Decision used when no reply arrives: modal prompts deny and non-modal prompts allow.
            var response = e.IsModal ? ModalDialogResponse.DENY : ModalDialogResponse.ALLOW;
            ShowInteractiveUI();

            JMessage request = null;

            switch (e.NotificationType)
            {
                case UserNotificationType.EnterAccessCode:
                    request = new JMessage() { Action = "view.pinprompt" };
                    break;

                case UserNotificationType.PrivacyScreenWithoutUserConsent:
                    request = new JMessage() { Action = "view.privacyscreenwithoutuserconsent" };
                    break;

                case UserNotificationType.PrivacyScreenWithUserConsent:

                    request = new JMessage() { Action = "view.privacyscreenwithuserconsent" };
                    break;

                case UserNotificationType.ServiceRequestUserConsentScreen:
                    request = new JMessage() { Action = "view.servicerequestuserconsentscreen" };
                    break;

                case UserNotificationType.ServiceNotificationWithoutUserConsentScreen:
                    request = new JMessage() { Action = "view.servicenotificationwithoutuserconsentscreen" };
                    break;
            }

            // The request's sequence number becomes the reference id. The Tool data carries it to
            // the UI, and GetMasterData reports it while the prompt is pending.
            LastNotificationModuleId = e.ModuleId;
            LastNotification = (int)e.NotificationType;
            LastNotificationReferenceId = request.SequenceNumber;

            Logger.LogInformation("DeviceController", "OnUserPrompt", string.Format("LastNotification: {0}", LastNotification));

            // The audit "begin" entry is written before the UI is contacted.
            UpdateEventLog(e.ModuleId, e.NotificationType, true);
            try
            {
                // A service-request consent prompt also raises the TryConsent security notice on
                // the remote control tool. The finally block clears it however the prompt ends.
                if (e.NotificationType == UserNotificationType.ServiceRequestUserConsentScreen && rc_tool != null)
                {
                        SendSecurtiyNotificationACL("ServiceRequestUserConsentScreen");
                }

                // If the channel is missing or closed, the error is logged and the default
                // decision is returned after the finally block. In that case LastNotification
                // stays set.
                if (GetPresentationClientAsync(10000).Result?.IsOpen ?? false)
                {
                    request.SetData(new Tool()
                    {
                        ToolId = e.ModuleId,
                        UserNotificationType = (int)e.NotificationType,
                        IsModal = e.IsModal,
                        IsUnAttendedMode = AuthProperties.GetIsUnAttendedMode(),
                        Notification = LastNotification,
                        NotificationReferenceId = LastNotificationReferenceId
                    });

                    JMessage jResponse = null;

                    // Only notification values 3 through 7 are sent and awaited. For any other
                    // value jResponse stays null and the default decision is returned. Modal
                    // prompts wait 900000 ms, non-modal ones 5000 ms.
                    if (LastNotification >= 3 && LastNotification <= 7)
                    {
                        // Ensuring UI response window is visible for sufficient time before timing out

                        if (e.IsModal)
                        {
                            jResponse = GetPresentationClient()?.SendWaitAsync(request, 900000)?.Result;
                        }
                        else
                        {
                            jResponse = GetPresentationClient()?.SendWaitAsync(request, 5000)?.Result;
                        }

                        Logger.LogInformation("DeviceController", "OnUserPrompt", string.Format("\nRequest: {0},\nResponse: {1}", request, jResponse));
                    }

                    // The pending notification is cleared before the reply is examined, including
                    // when no reply came back.
                    LastNotification = 0;
                    LastNotificationReferenceId = 0;
                    LastNotificationModuleId = 0;

                    if (jResponse == null)
                        return response;

                    Tool tool = jResponse.GetData<Tool>();
                    // The UI's integer is cast directly to ModalDialogResponse, so the UI and this
                    // enum must agree on values.
                    response = (ModalDialogResponse)tool.ModalDialogResponse;

                    // The PIN typed in the UI is stored only when the reply is to the PIN prompt.
                    if (jResponse.Action == "view.pinprompt")
                    {
                        AuthProperties.PIN = tool.Pin;
                    }

                    // An allow marks only the prompting tool as authenticated. Other module ids
                    // change no flag.
                    if (response == ModalDialogResponse.ALLOW)
                    {
                        switch (e.ModuleId)
                        {
                            case (ushort)ToolIdentifier.RemoteControl:
                                this.rc_isauthenticated = true;
                                break;

                            case (ushort)ToolIdentifier.FileManager:
                                this.fm_isauthenticated = true;
                                break;

                            case (ushort)ToolIdentifier.RemoteShell:
                                this.rs_isauthenticated = true;
                                break;
                        }
                    }

                    // The finish entry records allowed or denied. On a denied finish outside a
                    // session, UpdateEventLog also removes the audit channel and listeners.
                    UpdateEventLog(e.ModuleId, e.NotificationType, false, response == ModalDialogResponse.ALLOW);
                    return response;
                }

                Logger.LogError("DeviceController", "OnUserPrompt", string.Format("ModuleId: {0}, NotificationType: {1}, IsModal: {2} GetPresentationClientAsync Not Open!",
                    e.ModuleId.ToString("X"), e.NotificationType, e.IsModal));
            }
            finally
            {
                if (e.NotificationType == UserNotificationType.ServiceRequestUserConsentScreen)
                    ClearSecurtiyNotificationACL(0);

                // The UI is closed only on a deny with no tool in session, so an active session
                // keeps its UI open.
                if (response == ModalDialogResponse.DENY && rc_tool == null && fm_tool == null && rs_tool == null)
                    CloseInteractiveUI();
            }

            return response;
        }

        /// <summary>
        /// Forwards the controller's session-handle status to the UI as sessionhandlestate.changed.
        /// </summary>
        private void OnToolsControllerSessionHandleStatus(object sender, VeltaLio.Device.ActionStatus status)
        {
            Logger.LogInformation("DeviceController", "OnToolsControllerSessionHandleStatus", string.Format("ActionStatus: {0}", status));
            // A new session handle resets the streaming-paused flag and the security policy type.
            // This keeps a TryConsent left by the previous session from making ToolClosed clear a
            // notice in the new one.
            if (ClientPolicyInformation.SessionHandle != ClientPolicyInformation.PreviousSessionHandle)
            {
                ClientPolicyInformation.IsStreamingStatePaused = false;
                ClientPolicyInformation.ClientSecurityPolicyType = 0;
            }
            JMessage jRequest = new JMessage() { Action = "sessionhandlestate.changed" };
            jRequest.SetData(new VeltaLio.Net.Pipes.ActionStatus() { Status = (int)status });
            GetPresentationClient()?.SendAsync(jRequest);
        }

        /// <summary>
        /// The method is async void, so nothing awaits it and its exceptions are caught and logged
        /// here. The audit CP listener is registered first, so audit records from the new tool are
        /// forwarded to it.
        /// </summary>
        protected virtual async void OnSessionManagerToolCreated(object sender, ToolEventArgs e)
        {
            Logger.LogInformation("DeviceController", "OnSessionManagerToolCreated", "ModuleId : " + e.ModuleId.ToString("X"));

            try
            {
                LastNotificationModuleId = e.ModuleId;

                if (!IsRegisterEventLoggerForCP)
                    RegisterEventLoggerForCP();

                try
                {
                    ShowInteractiveUI();

                    switch (e.ModuleId)
                    {
                        case (ushort)ToolIdentifier.RemoteControl:
                            // Only the first create for remote control stores the tool and
                            // subscribes its events. A repeated create keeps the stored tool, so
                            // the handlers are not attached twice.
                            if (rc_tool == null)
                            {
                                rc_tool = e.Tool as IRemoteControlClientTool;
                                // The codec control type is read from local settings under its
                                // property name, with Preference as the fallback.
                                rc_tool.SelectedCodecControlType = SettingsDataContainer.Local.GetDefaultValueIfNotExists(nameof(rc_tool.SelectedCodecControlType),
                                    CodecControlType.Preference);
                                rc_tool.Event += OnToolEvent;
                                rc_tool.ElevateRequestEvent += OnRemoteControl_ElevateRequestEvent;
                                rc_tool.AlertUpdateEvent += OnRemoteControl_AlertUpdateEvent;
                                rc_tool.StreamingStateChanged += OnRemoteControlStreamingStateChanged;
                            }

                            // For remote control the flag is recomputed on every create. If
                            // initial authentication is already complete, an Authenticate event is
                            // sent to the UI at once through OnToolEvent.
                            rc_isauthenticated = AuthProperties.GetIsInitialAuthenticationCompleted(e.Tool.SessionHandle, e.ModuleId);
                            if (rc_isauthenticated)
                                OnToolEvent(rc_tool, new NotifyEventArgs(rc_tool.ModuleId, (int)RemoteControlEventIds.Authenticate));

                            break;

                        case (ushort)ToolIdentifier.FileManager:
                            // Unlike remote control, the file manager flag (and the shell flag
                            // below) is read only when the field is first set. A later create
                            // keeps the stored flag.
                            if (fm_tool == null)
                            {
                                fm_tool = e.Tool as IClientTool;
                                fm_tool.Event += OnToolEvent;
                                fm_isauthenticated = AuthProperties.GetIsInitialAuthenticationCompleted(e.Tool.SessionHandle, e.ModuleId);
                            }

                            if (fm_isauthenticated)
                                OnToolEvent(fm_tool, new NotifyEventArgs(fm_tool.ModuleId, (int)VeltaLio.Device.Tools.FileManager.FileManagerEventIds.Authenticate));

                            break;

                        case (ushort)ToolIdentifier.RemoteShell:
                            if (rs_tool == null)
                            {
                                rs_tool = e.Tool as IClientTool;
                                rs_tool.Event += OnToolEvent;
                                rs_isauthenticated = AuthProperties.GetIsInitialAuthenticationCompleted(e.Tool.SessionHandle, e.ModuleId);
                            }

                            if (rs_isauthenticated)
                                OnToolEvent(rs_tool, new NotifyEventArgs(rs_tool.ModuleId, (int)VeltaLio.Device.Tools.Diagnostics.RemoteShellEventIds.Authenticate));

                            break;
                    }

                    // Waits up to 10000 ms for the channel only to log its absence. The
                    // tool.created message is still attempted afterwards through the synchronous
                    // getter.
                    var client = await GetPresentationClientAsync(10000).SuppressContextFlow();
                    if (client?.IsOpen != true)
                    {
                        Logger.LogError("DeviceController", "OnSessionManagerToolCreated", string.Format("ModuleId : {0:X} UI Client Not Connected!", e.ModuleId));
                    }

                    JMessage request = new JMessage() { Action = "tool.created" };
                    // Participants is read from local settings and may be null before any
                    // participant query result has arrived.
                    request.SetData(new Tool()
                    {
                        ToolId = e.ModuleId,
                        SessionHandle = e.Tool.SessionHandle,
                        IsUnAttendedMode = AuthProperties.GetIsUnAttendedMode(),
                        Participants = this.Participants
                    });
                    GetPresentationClient()?.SendAsync(request);
                }
                finally
                {
                    // The subclass hook runs even if showing the UI or sending the message throws.
                    OnToolStateChanged(e.ModuleId, true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DeviceController", "OnSessionManagerToolCreated", ex);
            }
        }

        /// <summary>
        /// Notifies the UI and drops the tool and its flag. Once the controller reports no
        /// connected tools, it also removes the audit channel and unregisters both audit listeners.
        /// </summary>
        protected virtual void OnSessionManagerToolClosed(object sender, ToolEventArgs e)
        {
            Logger.LogInformation("DeviceController", "OnSessionManagerToolClosed", string.Format("ModuleId : {0:X}", e.ModuleId));

            try
            {
                try
                {
                    JMessage request = new JMessage() { Action = "tool.closed" };
                    request.SetData(new Tool()
                    {
                        ToolId = e.ModuleId,
                        SessionHandle = e.Tool.SessionHandle,
                        IsUnAttendedMode = AuthProperties.GetIsUnAttendedMode()
                    });
                    GetPresentationClient()?.SendAsync(request);

                    switch (e.ModuleId)
                    {
                        case (ushort)ToolIdentifier.RemoteControl:
                            rc_isauthenticated = false;
                            rc_tool = null;
                            // Closing remote control also disposes the whiteboard through the
                            // virtual hook, which returns 0 and does nothing in this base class.
                            DisposeWhiteboard();
                            break;

                        case (ushort)ToolIdentifier.FileManager:
                            fm_isauthenticated = false;
                            fm_tool = null;
                            break;

                        case (ushort)ToolIdentifier.RemoteShell:
                            rs_isauthenticated = false;
                            rs_tool = null;
                            break;
                    }

                    // The pending type and reference are cleared only when they belong to the
                    // closing module. LastNotificationModuleId itself keeps its value.
                    if (e.ModuleId == (ushort)LastNotificationModuleId)
                    {
                        LastNotification = 0;
                        LastNotificationReferenceId = 0;
                    }
                }
                finally
                {
                    // TryConsent is set by SendSecurtiyNotificationACL. Clearing here removes any
                    // notice a consent prompt left on the remote control tool.
                    if (ClientPolicyInformation.ClientSecurityPolicyType == (int)ClientRCPermissionPolicy.TryConsent)
                        ClearSecurtiyNotificationACL(0);

                    OnToolStateChanged(e.ModuleId, false);

                    // IsInSession asks the controller's connected tools, not the fields nulled
                    // above, so the teardown depends on the controller's own view.
                    if (!IsInSession)
                    {
                        if (!string.IsNullOrEmpty(ClientPolicyInformation.AuditLogFileName))
                            EventLogger.RemoveChannel(ClientPolicyInformation.AuditLogFileName, true);

                        UnRegisterEventLoggerForUI();
                        UnRegisterEventLoggerForCP();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DeviceController", "OnSessionManagerToolClosed", ex);
            }
            finally
            {
                // The UI closes only once all three tool fields are null. It stays open when
                // UninstallOnExit is set, because SessionCloseRoutine then uses it.
                if (rc_tool == null && fm_tool == null && rs_tool == null)
                {
                    if (!ClientPolicyInformation.UninstallOnExit)
                        CloseInteractiveUI();
                }
            }
        }

        /// <summary>
        /// Mirrors each state into SessionState and the UI and rechecks device info. On NONE it
        /// also clears the participants, runs SessionCloseRoutine and drops the tool references
        /// without unsubscribing their events.
        /// </summary>
        private async void OnSessionManagerStateChanged(object sender, EventArgs e)
        {
            Logger.LogInformation("DeviceController", "OnSessionManagerStateChanged", string.Format("State : {0}", (sender as SessionManager)?.State));

            try
            {
                // A sender that is not a SessionManager reads as NONE, which triggers the cleanup
                // in the finally block.
                SessionManagerState state = (sender as SessionManager)?.State ?? SessionManagerState.NONE;
                SessionState = state;

                try
                {
                    JMessage jRequest = new JMessage() { Action = "sessionstate.changed" };
                    jRequest.SetData(new Tool()
                    {
                        ToolState = (int)state,
                        IsUnAttendedMode = AuthProperties.GetIsUnAttendedMode()
                    });
                    GetPresentationClient()?.SendAsync(jRequest);

                    // The device-info check runs on every state change. If it throws, the finally
                    // block still runs the hook and the NONE cleanup.
                    await CheckUpdateDeviceInfoAsync().SuppressContextFlow();
                }
                finally
                {
                    OnSessionStateChanged(state);

                    if (state == SessionManagerState.NONE)
                    {
                        Participants = null;
                        this.SessionCloseRoutine();
                        if (rc_tool != null)
                        {
                            rc_tool = null;
                        }
                        if (fm_tool != null)
                        {
                            fm_tool = null;
                        }
                        if (rs_tool != null)
                        {
                            rs_tool = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DeviceController", "OnSessionManagerStateChanged", ex);
            }
        }

        /// <summary>
        /// Handles two signal kinds. Participant query results are compared, audited and shown to
        /// the UI; chat messages are forwarded to the UI. The method is async void, so errors stop
        /// at the catch.
        /// </summary>
        private async void OnSessionManagerMessageReceived(object sender, SignalMessage sigMessage)
        {
            Logger.LogInformation("DeviceController", "OnSessionManagerMessageReceived", string.Format("Message : {0}", sigMessage));

            try
            {
                if (sigMessage.SignalCode == SignalCode.GET_MESSAGE)
                {
                    if (sigMessage.ContainsParameter("QUERY_RESULT"))
                    {
                        var queryResult = (SignalMessage.SignalParameter<STRING_UNICODE>)sigMessage.GetParameter("QUERY_RESULT");

                        GetMessage.QueryResult result = null;
                        // A missing or blank QUERY_RESULT leaves result null, and the loop then
                        // runs over an empty sequence.
                        if (queryResult != null && queryResult.Value != null && !string.IsNullOrWhiteSpace(queryResult.Value.Data))
                            result = Newtonsoft.Json.JsonConvert.DeserializeObject<GetMessage.QueryResult>(queryResult.Value.Data);

                        foreach (var node in result?.Nodes ?? Enumerable.Empty<GetMessage.QueryNodeResult>())
                        {
                            if (node.Name.Equals("Assist.Session.Collaboration.Participants"))
                            {
                                // Only nodes with DataFormat 1 are deserialized as JSON
                                // participant lists. Other formats are skipped.
                                if (node.DataFormat == 1)
                                {
                                    // This local shadows the Participants property.
                                    // UpdateParticipantList compares it with the stored list
                                    // before replacing the stored one.
                                    var Participants = Newtonsoft.Json.JsonConvert.DeserializeObject<ParticipantsList>(node.Data);
                                    UpdateParticipantList(Participants);
                                    JMessage jRequest = new JMessage() { Action = "view.ui.participants" };
                                    jRequest.SetData(Participants);
                                    var presentationClient = await GetPresentationClientAsync(30000).SuppressContextFlow();
                                    if (presentationClient != null)
                                    {
                                        // The reply is awaited for up to 30000 ms but only logged.
                                        var jResponse = await presentationClient.SendWaitAsync(jRequest, 30000).SuppressContextFlow();
                                        Logger.LogInformation("DeviceController", "OnSessionManagerMessageReceived", string.Format("Request: {0}, Response: {1}", jRequest, jResponse));
                                    }
                                }
                            }
                        }
                    }
                }
                else if (sigMessage.SignalCode == SignalCode.SESSION_CHAT)
                {
                    if (sigMessage.ContainsParameter("MESSAGE_TYPE"))
                    {
                        var messageType = (SignalMessage.SignalParameter<UINT_16>)sigMessage.GetParameter("MESSAGE_TYPE");
                        // Only these four chat types are forwarded. FROM, TO and MESSAGE_ID must
                        // all be present, while PAYLOAD is optional and leaves Payload unset when
                        // absent.
                        if (messageType.Value == (ushort)(ChatType.Plaintext)
                            || messageType.Value == (ushort)(ChatType.Media)
                            || messageType.Value == (ushort)(ChatType.Pointer)
                            || messageType.Value == (ushort)(ChatType.ReadReceipt))
                        {
                            if (sigMessage.ContainsParameter("FROM") && sigMessage.ContainsParameter("TO") && sigMessage.ContainsParameter("MESSAGE_ID"))
                            {
                                var from = (SignalMessage.SignalParameter<UINT_16>)sigMessage.GetParameter("FROM");
                                var to = (SignalMessage.SignalParameter<UINT_16>)sigMessage.GetParameter("TO");
                                var messageId = (SignalMessage.SignalParameter<STRING_UNICODE>)sigMessage.GetParameter("MESSAGE_ID");

                                var payload = (SignalMessage.SignalParameter<ARRAY_RAWBYTE>)sigMessage.GetParameter("PAYLOAD");

                                JMessage jRequest = new JMessage() { Action = "view.ui.chat" };
                                var chatInfo = new Communication.Messages.Message()
                                {
                                    From = from.Value,
                                    To = to.Value,
                                    MessageType = messageType.Value,
                                    MessageId = messageId.Value
                                };

                                if (payload != null)
                                {
                                    chatInfo.Payload = payload.Value;
                                }

                                jRequest.SetData(chatInfo);

                                GetPresentationClient()?.SendAsync(jRequest);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DeviceController", "OnSessionManagerMessageReceived", ex);
            }
        }

        /// <summary>
        /// Runs when the session reaches NONE. If UninstallOnExit is set, it shows the UI and asks
        /// it to launch and display the uninstall consent, blocking on .Result up to 10000 ms for
        /// the channel. Errors are only logged.
        /// </summary>
        protected void SessionCloseRoutine()
        {
            Logger.LogInformation("DeviceController", "SessionCloseRoutine", "Application Cleanup routine");
            try
            {

                Logger.LogInformation("DeviceController", "SessionCloseRoutine", String.Format("UninstallOnExit: {0}", ClientPolicyInformation.UninstallOnExit));

                if (ClientPolicyInformation.UninstallOnExit)
                {
                    ShowInteractiveUI();

                    if (GetPresentationClientAsync(10000).Result?.IsOpen ?? false)
                    {
                        GetPresentationClient()?.SendAsync(new JMessage() { Action = "launchui" });
                        GetPresentationClient()?.SendAsync(new JMessage() { Action = "view.showuninstallconsent" });
                    }
                }

            }
            catch (Exception e)
            {
                Logger.LogError("DeviceController", "SessionCloseRoutine", e);
            }
            Logger.LogInformation("DeviceController", "SessionCloseRoutine", "End()");

        }

        /// <summary>
        /// Empty in this class. Overrides supply the platform's uninstall.
        /// </summary>
        public virtual void SelfAppUninstall()
        {
        }

        private void OnRemoteControlStreamingStateChanged(object sender, StreamingEventArgs e)
        {
            Logger.LogInformation("DeviceController", "OnRemoteControlStreamingStateChanged", string.Format("DisplayId: {0}, State: {1}", e.DisplayId, e.State));

            // Any streaming change on any display re-sends the persistent notification for every
            // display.
            SetPersistentNotification();
        }

        /// <summary>
        /// Stores the elevate type as LastNotification, with its reference id and the remote
        /// control module id. OnToolEvent and GetMasterData then carry this pending request.
        /// </summary>
        private void OnRemoteControl_ElevateRequestEvent(object sender, ElevateRequestEventArgs e)
        {

            Logger.LogVerbose("DeviceController", "OnRemoteControl_ElevateRequestEvent", String.Format("ReferenceId : {0}, ElevateType : {1}", e.ReferenceId, e.ElevateType));

            LastNotificationModuleId = (ushort)ToolIdentifier.RemoteControl;
            LastNotification = e.ElevateType;
            LastNotificationReferenceId = e.ReferenceId;
            ShowInteractiveUI();

            // Blocks up to 10000 ms for the channel. If the channel is closed the request is only
            // logged, and the LastNotification values stay set.
            if (GetPresentationClientAsync(10000).Result?.IsOpen ?? false)
            {
                JMessage request = new JMessage() { Action = "view.elevatefeature.userconsent" };
                request.SetData(new ElevateFeatureUserConsent() { ToolId = (ushort)ToolIdentifier.RemoteControl, ReferenceId = e.ReferenceId, ElevateType = e.ElevateType });
                GetPresentationClient()?.SendAsync(request);
            }
            else
            {
                Logger.LogError("DeviceController", "OnRemoteControl_ElevateRequestEvent", String.Format("ReferenceId : {0} GetPresentationClientAsync Not Open!", e.ReferenceId));
            }
        }

        private void OnRemoteControl_AlertUpdateEvent(object sender, AlertUpdateEventArgs e)
        {
            // The alert name is resolved only for the log. The raw value is sent to the UI as a
            // byte.
            Logger.LogVerbose("DeviceController", "OnRemoteControl_AlertUpdateEvent", String.Format("AlertType : {0}", Enum.GetName(typeof(VeltaLio.Tools.RemoteControl.BearerMessages.AlertType), e.Alert)));

            if (GetPresentationClientAsync(10000).Result?.IsOpen ?? false)
            {
                JMessage request = new JMessage() { Action = "view.alertupdate" };
                request.SetData(new AlertUpdate() { AlertType = (byte)e.Alert });
                GetPresentationClient()?.SendAsync(request);
            }
        }
        /// <summary>
        /// Relays every tool event to the UI together with the current pending notification and
        /// reference id.
        /// </summary>
        private void OnToolEvent(object sender, NotifyEventArgs e)
        {
            Logger.LogInformation(
                "DeviceController", "OnToolEvent",
                string.Format("ModuleId: {0}, EventId: {1}", e.ModuleId.ToString("X"), e.EventId));

            JMessage request = new JMessage() { Action = "view.event" };
            request.SetData(new Tool()
            {
                ToolId = e.ModuleId,
                EventId = e.EventId,
                IsUnAttendedMode = AuthProperties.GetIsUnAttendedMode(),
                Notification = LastNotification,
                NotificationReferenceId = LastNotificationReferenceId
            });

            GetPresentationClient()?.SendAsync(request);

            // Event id 3 from any tool, or 7 from remote control, also brings the UI up.
            if (e.EventId == 3 ||
                (e.ModuleId == (ushort)ToolIdentifier.RemoteControl && e.EventId == 7))
            {
                ShowInteractiveUI();
            }
        }


        /// <summary>
        /// Registers factories for the three tools: display capture and input for remote control, a
        /// security service for the file manager, and the environment for the shell. It then
        /// refreshes DeviceMeta and the HTTP headers.
        /// </summary>
        public void RegisterTools()
        {
            Logger.LogInformation("DeviceController", "RegisterTools", "RemoteControl, FileManager, RemoteShellTool");
            VeltaLio.Device.Tools.RemoteControl.Register(Services.Environment.GetEnvironment(), () => { return new Services.RemoteControl.DisplayCapture(); }, () => { return new Services.RemoteControl.Input(); });
            VeltaLio.Device.Tools.FileManager.FileManager.Register(() => { return new Services.Security(); });
            VeltaLio.Device.Tools.RemoteShell.RemoteShell.Register(Services.Environment.GetEnvironment());
            SetDeviceMeta();
        }

        public void SetDeviceMeta()
        {
            var env = Services.Environment.GetEnvironment();
            // If SystemInformation is null, each DeviceMeta field is set to null.
            DeviceMeta.OS = env.SystemInformation?.OperatingSystem;
            DeviceMeta.Make = env.SystemInformation?.Manufacturer;
            DeviceMeta.ClientVersion = env.SystemInformation?.ApplicationVersion;
            DeviceMeta.Model = env.SystemInformation?.Model;
            DeviceMeta.OSVersion = env.SystemInformation?.OperatingSystemVersion;
            SetHttpHeaders();
        }

        public void SetHttpHeaders()
        {
            // Replaces the global custom header collection with one built from DeviceMeta, so it
            // must run again after any DeviceMeta change, as RegisterAsync does.
            Net.Http.CustomHTTPHeaderCollection = DeviceMeta.GetHTTPHeaderCollection();
        }

        /// <summary>
        /// Status is StatusResults.Success once the device is enrolled with the given server,
        /// tenant and EMM id, otherwise StatusResults.Failure.
        /// </summary>
        public async Task<VeltaLio.Net.Pipes.ActionStatus> RegisterAsync(RegistrationInfo registrationInfo)
        {
            Logger.LogInformation("DeviceController", "RegisterAsync", string.Format("RegistrationInfo: {0}", registrationInfo));

            try
            {
                // An empty server fails early. The finally block still refreshes the
                // push-notification channel.
                if (string.IsNullOrEmpty(registrationInfo.Server))
                {
                    return new VeltaLio.Net.Pipes.ActionStatus() { Status = StatusResults.Failure };
                }

                // The EMM id is placed in DeviceMeta, and the headers are rebuilt before any
                // server call below.
                if (!string.IsNullOrEmpty(registrationInfo.EmmId))
                {
                    DeviceMeta.EMMID = registrationInfo.EmmId;
                    SetHttpHeaders();
                }

                // The server is asked to verify only when server, EMM id and tenant all equal the
                // stored enrollment. string.Equals counts two nulls as equal.
                bool verifyEnrollment = string.Equals(registrationInfo.Server, enrollmentInfo.AnchorUrl) &&
                    string.Equals(registrationInfo.EmmId, enrollmentInfo.DeviceId) &&
                    string.Equals(registrationInfo.TenantId, enrollmentInfo.TenantId);

                if (verifyEnrollment)
                    verifyEnrollment = await enroller.VerifyEnrollmentAsync().SuppressContextFlow();

                if (verifyEnrollment)
                {
                    // Already Enrolled
                    Logger.LogWarning(nameof(DeviceController), nameof(RegisterAsync), "Already Enrolled!");

                    int deviceOwnership = registrationInfo.DeviceOwnership;
                    // Ownership is saved only when it is strictly above ANY and at most UNKNOWN.
                    // Other values leave the stored ownership unchanged.
                    if (deviceOwnership > DeviceOwnershipType.ANY && deviceOwnership <= DeviceOwnershipType.UNKNOWN)
                    {
                        Logger.LogInformation(nameof(DeviceController), nameof(RegisterAsync), $"Saving DeviceOwnershipType retrieved from Hub: {deviceOwnership}");
                        this.enrollmentInfo.DeviceOwnership = deviceOwnership;
                    }

                    // The already-enrolled path returns Success even when push-handle acquisition
                    // fails.
                    if (await AcquirePushNotificationHandleAsync().SuppressContextFlow())
                        Logger.LogInformation(nameof(DeviceController), nameof(RegisterAsync), "Already Enrolled. AcquirePushNotificationHandleAsync Complete!");

                    return new VeltaLio.Net.Pipes.ActionStatus() { Status = StatusResults.Success };
                }

                // The enrollment info is overwritten before EnrollAsync, so a failed enrollment
                // leaves these new values in place.
                enrollmentInfo.AnchorUrl = registrationInfo.Server;
                enrollmentInfo.TenantId = registrationInfo.TenantId;
                enrollmentInfo.DeviceId = registrationInfo.EmmId;
                enrollmentInfo.CryptoSuite = 2;
                enrollmentInfo.DeviceOwnership = registrationInfo.DeviceOwnership;
                enrollmentInfo.Id = registrationInfo.EnrollmentId;
                enrollmentInfo.Pin = registrationInfo.EnrollmentPin;

                // Example: server "srv", tenant "t1" and EMM id "e1" give
                // "srv;tenantid:t1;emmid:e1". Empty tenant or EMM parts are left out.
                string alternateIdentifier = registrationInfo.Server;
                if (!string.IsNullOrEmpty(registrationInfo.TenantId))
                {
                    alternateIdentifier += ";tenantid:" + registrationInfo.TenantId;
                }
                if (!string.IsNullOrEmpty(registrationInfo.EmmId))
                {
                    alternateIdentifier += ";emmid:" + registrationInfo.EmmId;
                }

                EnrollmentRequest request = new EnrollmentRequest();
                request.DeviceIdentifier = GetDeviceIdentifier(registrationInfo);
                request.AlternateIdentifier = alternateIdentifier;
                IEnumerable<ushort> toolIdentifiers = ClientToolFactory.GetRegisteredTools();
                IEnvironment env = Services.Environment.GetEnvironment();

                var status = await enroller.EnrollAsync(request, false, env, toolIdentifiers).SuppressContextFlow();
                // The enroller reports the server's status code; OK means the device is enrolled.
                bool enrolled = status?.Item1 == (int)Channels.StatusCodes.OK;
                // Post-enroll steps run only for a successful enrollment with an EMM id. The
                // stored handle is cleared before a new one is acquired, and if acquisition fails
                // a device-info check runs instead.
                if (enrolled && !string.IsNullOrEmpty(registrationInfo.EmmId))
                {
                    ClientPolicyInformation.EMMID = registrationInfo.EmmId;
                    SetHttpHeaders();

                    SettingsDataContainer.Local.SetValue<string>("PushNotificationHandle", string.Empty);

                    if (await AcquirePushNotificationHandleAsync().SuppressContextFlow())
                    {
                        Logger.LogInformation("DeviceController", "RegisterAsync", "AcquirePushNotificationHandleAsync Complete!");
                    }
                    else
                    {
                        await CheckUpdateDeviceInfoAsync();
                    }
                }
                return new VeltaLio.Net.Pipes.ActionStatus() { Status = enrolled ? StatusResults.Success : StatusResults.Failure };
            }
            catch (Exception e)
            {
                Logger.LogError("DeviceController", "RegisterAsync", e);
            }
            finally
            {
                TroubleshootingDataContainer.Local.UpdatePushNotificationChannel();
            }

            // Reached only after an exception, which is logged above.
            return new VeltaLio.Net.Pipes.ActionStatus() { Status = StatusResults.Failure };
        }

        /// <summary>
        /// Prefers the system identifier, then the EMM id, then a new random GUID. The GUID differs
        /// on every call.
        /// </summary>
        public string GetDeviceIdentifier(RegistrationInfo registrationInfo)
        {
            string identifier = Services.Environment.GetEnvironment().SystemInformation.Identifier;
            if (string.IsNullOrWhiteSpace(identifier))
            {
                if (!string.IsNullOrWhiteSpace(registrationInfo.EmmId))
                {
                    identifier = registrationInfo.EmmId;
                }
                else
                {
                    Logger.LogCritical("DeviceController", "GetDeviceIdentifier", "System identifier (SerialNumber) is empty.");
                    identifier = Guid.NewGuid().ToString();
                }
            }
            return identifier;
        }

        /// <summary>
        /// FROM is always the controller operator and MESSAGE_ID is always a new GUID, so
        /// chatInfo.From and chatInfo.MessageId are not used. Only To, MessageType and Payload are
        /// taken from the argument.
        /// </summary>
        public async Task SendChatAsync(Communication.Messages.Message chatInfo)
        {
            var signalMessage = new SignalMessage();

            signalMessage.Source = (ushort)SignalModuleId.SESSION;
            signalMessage.Destination = (ushort)SignalModuleId.CONTROLLER;
            signalMessage.SignalCode = SignalCode.SESSION_CHAT;

            var source = new SignalMessage.SignalParameter<UINT_16>();
            source.Name = "FROM";
            source.Value.Data = (ushort)SignalModuleId.CONTROLLER_OPERATOR;
            signalMessage.AddParameter(source);

            var to = new SignalMessage.SignalParameter<UINT_16>();
            to.Name = "TO";
            to.Value.Data = chatInfo.To;
            signalMessage.AddParameter(to);

            var mesageType = new SignalMessage.SignalParameter<UINT_16>();
            mesageType.Name = "MESSAGE_TYPE";
            mesageType.Value.Data = chatInfo.MessageType;
            signalMessage.AddParameter(mesageType);

            var messageId = new SignalMessage.SignalParameter<STRING_UNICODE>();
            messageId.Name = "MESSAGE_ID";
            messageId.Value.Data = Guid.NewGuid().ToString();
            signalMessage.AddParameter(messageId);

            var payload = new SignalMessage.SignalParameter<ARRAY_RAWBYTE>();
            payload.Name = "PAYLOAD";
            payload.Value.Data = chatInfo.Payload;
            signalMessage.AddParameter(payload);

            await controller.SessionManager.SendChatMessageAsync(signalMessage);
            return;
        }

        /// <summary>
        /// An async void wrapper: callers cannot await it or catch its exceptions.
        /// </summary>
        public async void UpdateDeviceInfoAsync()
        {
            await CheckUpdateDeviceInfoAsync();
        }

        /// <summary>
        /// Returns the enroller's result for the current environment and registered tools. The log
        /// line shows the DeviceInfoUpdated setting before the check.
        /// </summary>
        public async Task<bool> CheckUpdateDeviceInfoAsync()
        {
            Logger.LogInformation("DeviceController", "CheckUpdateDeviceInfoAsync", String.Format("DeviceInfoUpdated: {0}", SettingsDataContainer.Local.GetValue<bool>("DeviceInfoUpdated")));
            var toolIdentifiers = ClientToolFactory.GetRegisteredTools();
            return await enroller.CheckUpdateDeviceInfoAsync(Services.Environment.GetEnvironment(), toolIdentifiers).SuppressContextFlow();
        }

        /// <summary>
        /// The milliseconds argument and the trace values are only logged; ConnectAsync is not
        /// given a timeout and the method always returns true once it completes.
        /// </summary>
        public async Task<bool> Connect(DeviceConnectModel deviceConnectModel, int milliseconds = 180000)
        {
            int deviceOwnership = deviceConnectModel.DeviceOwnership;
            Logger.LogInformation("DeviceController", "Connect", string.Format("Enrollment.DeviceOwnership: {0}, deviceOwnership: {1}, milliseconds: {2}, TraceCorrelationId: {3}, TraceSource: {4}", EnrollmentInfo.DeviceOwnership, deviceOwnership, milliseconds, deviceConnectModel.TraceCorrelationId, deviceConnectModel.TraceSource));

            // The display is woken first. The base WakeUpDisplay does nothing and returns false.
            WakeUpDisplay();
            await controller.ConnectAsync(deviceOwnership).SuppressContextFlow();
            return true;
        }

        public async Task<bool> ConnectOnce(int deviceOwnership = 0, int milliseconds = 30000)
        {
            Logger.LogInformation("DeviceController", "ConnectOnce", string.Format("Enrollment.DeviceOwnership: {0}, deviceOwnership: {1}, milliseconds: {2}", EnrollmentInfo.DeviceOwnership, deviceOwnership, milliseconds));
            WakeUpDisplay();
            // Unlike Connect, this passes the timeout on to the controller.
            await controller.ConnectOnce(deviceOwnership, milliseconds).SuppressContextFlow();
            return true;
        }

        public virtual bool WakeUpDisplay()
        {
            return false;
        }

        public virtual int DisposeWhiteboard()
        {
            return 0;
        }

        public async Task<bool> UnregisterAsync()
        {
            // Returns false when there is no controller or no device, without logging.
            if (controller == null || (controller != null && controller.Device == null))
            {
                return false;
            }

            Logger.LogInformation("DeviceController", "UnregisterAsync", "Uuid: " + controller.Device.Uuid);
            bool unenrolled = false;

            try
            {
                // Tools are disconnected only while the session state is not NONE, and before the
                // enroller unenrolls.
                if (controller.State != SessionManagerState.NONE)
                {
                    if (rc_tool != null)
                        await rc_tool.DisconnectAsync().SuppressContextFlow();

                    if (fm_tool != null)
                        await fm_tool.DisconnectAsync().SuppressContextFlow();

                    if (rs_tool != null)
                        await rs_tool.DisconnectAsync().SuppressContextFlow();
                }

                unenrolled = await enroller.UnEnrollAsync().SuppressContextFlow();

                JMessage jRequest = new JMessage() { Action = "device.unenroll" };
                // The UI receives 1 for success and 0 for failure. An exception skips this message
                // and returns false.
                jRequest.SetData(new VeltaLio.Net.Pipes.ActionStatus() { Status = unenrolled ? 1 : 0 });
                GetPresentationClient()?.SendAsync(jRequest);
            }
            catch (Exception e)
            {
                Logger.LogError("DeviceController", "UnregisterAsync", e);
            }

            return unenrolled;
        }

        public RemoteControlTool GetDisplays()
        {
            RemoteControlTool tool = null;
            try
            {
                // Only a concrete RemoteControl instance is accepted. Any other implementation is
                // logged as null, and null is returned.
                if (rc_tool != null && rc_tool as RemoteControl != null)
                {
                    RemoteControl rct = rc_tool as RemoteControl;
                    tool = new RemoteControlTool(rct);

                    foreach (IDisplayDeviceInfo display in rct.GetDisplays())
                    {
                        Display d = new Display()
                        {
                            Id = display.Id,
                            IsPrimary = display.IsPrimary,
                            Name = display.Name,
                            State = (int)display.State
                        };
                        tool.Displays.Add(d);
                    }

                    return tool;
                }
                Logger.LogError("DeviceController", "GetDisplays", "rc_tool is NULL");
            }
            catch (Exception ex)
            {
                Logger.LogError("DeviceController", "GetDisplays", ex);
            }
            return tool;
        }

        public RemoteControlTool GetActiveDisplay()
        {
            RemoteControlTool tool = null;
            try
            {
                // Returns null when rc_tool is null. Otherwise the first display found streaming
                // or paused fills the active fields; if none is, the tool comes back with its
                // display fields unset.
                if (rc_tool != null)
                {
                    tool = new RemoteControlTool(rc_tool);
                    var displays = rc_tool.GetDisplays();
                    if (displays != null)
                    {
                        foreach (IDisplayDeviceInfo display in displays)
                        {
                            var state = rc_tool.GetStreamingState(display.Id);
                            if (state == StreamingState.InProgress || state == StreamingState.Paused)
                            {
                                tool.ActiveDisplayId = display.Id;
                                tool.DisplayName = display.Name;
                                tool.StreamingState = state;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DeviceController", "GetActiveDisplay", ex);
            }
            return tool;
        }

        /// <summary>
        /// Logs the current display, then reports each display to the protected overload. With no
        /// remote control tool, nothing is sent.
        /// </summary>
        public void SetPersistentNotification()
        {
            Logger.LogInformation("DeviceController", "SetPersistentNotification", string.Format("CurrentDisplayID: {0}", rc_tool?.GetCurrentDisplayId() ?? 0));

            var displayDevices = rc_tool?.GetDisplays();
            Logger.LogInformation("DeviceController", "SetPersistentNotification", string.Format("displays.Count() {0}", displayDevices?.Count()));

            if (displayDevices != null)
            {
                foreach (var displayDevice in displayDevices)
                    SetPersistentNotification(displayDevice, rc_tool?.GetStreamingState(displayDevice.Id) ?? StreamingState.Stopped);
            }
        }

        protected virtual void SetPersistentNotification(IDisplayDeviceInfo device, StreamingState streamingState)
        {
            Logger.LogInformation("DeviceController", "SetPersistentNotification", string.Format("Display Id: {0}, Name: {1}. Streaming State: {2}", device.Id, device.Name, streamingState));

            // Displays without a name are skipped with an error.
            if (string.IsNullOrEmpty(device.Name))
            {
                Logger.LogError("DeviceController", "SetPersistentNotification", string.Format("Display Id: {0}, {1} is null or empty!", device.Id, nameof(device.Name)));
                return;
            }

            // Only InProgress sends a notification. Paused and stopped states send nothing from
            // here.
            if (streamingState == StreamingState.InProgress)
            {
                JMessage request = new JMessage() { Action = "rc.persistentnotification" };

                request.SetData(new RemoteControlTool(rc_tool)
                {
                    StreamingState = streamingState,
                    DisplayName = device.Name,
                    DisplayId = device.Id
                });

                GetPresentationClient()?.SendAsync(request);
            }
        }

        public void Pause(int displayID)
        {
            Logger.LogInformation("DeviceController", "Pause", string.Format("displayID: {0}", displayID));
            // Does nothing when rc_tool is null, as do Resume and the ACL and elevate methods
            // below.
            rc_tool?.Pause(displayID);
        }

        public void Resume(int displayID)
        {
            Logger.LogInformation("DeviceController", "Resume", string.Format("displayID: {0}", displayID));
            rc_tool?.Resume(displayID);
        }

        public void SendSecurtiyNotificationACL(String featureType)
        {
            // Setting TryConsent here is what makes a later tool close, or the end of a consent
            // prompt, clear the notice.
            ClientPolicyInformation.ClientSecurityPolicyType = (int)ClientRCPermissionPolicy.TryConsent;
            Logger.LogInformation("DeviceController", "SendSecurtiyNotificationACL", "featureType : " + featureType);
            rc_tool?.SendSecurtiyNotificationAsync((VeltaLio.Tools.RemoteControl.BearerMessages.ClientSecurityPolicyType)ClientRCPermissionPolicy.TryConsent, featureType);

        }

        public void ClearSecurtiyNotificationACL(int displayId)
        {
            Logger.LogInformation("DeviceController", "ClearSecurtiyNotificationACL", string.Format("displayID: {0}", displayId));
            // Every call in this class passes display id 0.
            rc_tool?.ClearSecurtiyNotificationAsync(displayId);
        }

        public void ElevateFeatureResponse(int featureId, bool response)
        {
            rc_tool?.ElevateFeatureResponse(featureId, response);
        }

        /// <summary>
        /// Unknown tool ids and absent tools do nothing.
        /// </summary>
        public async Task DisconnectAsync(ushort toolId)
        {
            Logger.LogInformation("DeviceController", "DisconnectAsync", "toolId: " + toolId.ToString("X"));
            switch (toolId)
            {
                case (ushort)ToolIdentifier.RemoteControl:
                    if (rc_tool != null)
                        await rc_tool.DisconnectAsync().SuppressContextFlow();
                    break;

                case (ushort)ToolIdentifier.FileManager:
                    if (fm_tool != null)
                        await fm_tool.DisconnectAsync().SuppressContextFlow();
                    break;

                case (ushort)ToolIdentifier.RemoteShell:
                    if (rs_tool != null)
                        await rs_tool.DisconnectAsync().SuppressContextFlow();
                    break;

            }
        }

        /// <summary>
        /// Builds the view model the UI reads: device identity, connected tools, pending
        /// notification, proxy prompt, unattended mode and log status. With no controller or device
        /// it returns an empty DeviceView.
        /// </summary>
        public ViewModel GetMasterData()
        {
            if (controller == null || (controller != null && controller.Device == null))
            {
                return new ViewModel() { Device = new DeviceView() };
            }

            // IsInSession here comes from the three tool fields, not from the controller's
            // connected tools as the IsInSession property does.
            ViewModel model = new ViewModel()
            {
                Device = new DeviceView()
                {
                    AlternateIdentifer = controller.Device.AlternativeDeviceId,
                    AnchorUrl = controller.Device.Enrollment?.AnchorUrl,
                    DeviceIdentifier = controller.Device.DeviceId,
                    EMMID = controller.Device.Enrollment?.DeviceId,
                    IsEnrolled = controller.Device.IsEnrolled
                },
                ConnectedTools = controller.GetConnectedTools(),
                IsInSession = rc_tool != null || fm_tool != null || rs_tool != null,
                IsToolSuspend = this.IsToolSuspend,
                Notification = LastNotification,
                NotificationReferenceId = LastNotificationReferenceId,
                ModuleId = this.LastNotificationModuleId,
                HasPrivacyPolicyShown = AuthProperties.HasPrivacyPolicyShown,
                ShowProxy = showProxy,
                ProxyReferenceId = proxyReferenceId,
                IsUnAttendedMode = AuthProperties.GetIsUnAttendedMode(),
                LogStatus = new LogStatus()
                {
                    IsDebugEnabled = ClientPolicyInformation.IsDebugEnabled,
                    DebugLogEnabledTime = ClientPolicyInformation.DebugLogEnabledTime
                }
            };

            // A stored elevate type that parses as ElevateRequestType replaces the pending
            // notification value in the model.
            if (Enum.TryParse(ClientPolicyInformation.RemoteControlElevateType, out ElevateRequestType elevateRequestType))
                model.Notification = (int)elevateRequestType;

            return model;
        }

        /// <summary>
        /// The tools the UI loads are the connected tools of the master data.
        /// </summary>
        public ViewModel LoadTools()
        {
            return GetMasterData();
        }

        public void CloseInteractiveUI()
        {
            // Runs on the thread pool without being awaited, so callers never wait for the UI to
            // close.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                return await GetPresentationClient()?.SendAsync(new JMessage() { Action = "closeui" });
            });
        }

        public async Task<bool> GetLatestLocalePoliciesAsync(string locale)
        {
            try
            {
                // Policies are fetched only when the controller's device is enrolled. Otherwise,
                // or on error, the result is false.
                if (controller?.Device?.IsEnrolled == true)
                    return await enroller.GetLatestPolicyAsync(locale).SuppressContextFlow();
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(DeviceController), nameof(GetLatestLocalePoliciesAsync), e);
            }
            return false;
        }

        /// <summary>
        /// The code-signature check of a pipe peer belongs to the macOS agent; this agent trusts no
        /// peer through it.
        /// </summary>
        public virtual bool ValidatePeerForSigningCertificate(IntPtr socketHandle)
        {
            return false;
        }

        /// <summary>
        /// No-op hooks for subclasses. The tool-state hook runs after tool create and close, and
        /// the session hook after each session state change.
        /// </summary>
        protected virtual void OnSessionAuthenticated(object sender, EventArgs e)
        {
        }

        protected virtual void OnToolStateChanged(ushort moduleId, bool isOpen)
        {
        }

        protected virtual void OnSessionStateChanged(SessionManagerState state)
        {
        }

        public virtual void ShowInteractiveUI(string args = null)
        { 
            // The base class only logs. Every place here that needs the UI visible calls this
            // first.
            Logger.LogInformation(nameof(DeviceController), nameof(ShowInteractiveUI), "virtual");
        }

        /// <summary>
        /// Subscription is detected by handler name on EventLogger, not from the counter.
        /// </summary>
        public bool IsRegisterEventLoggerForUI => EventLogger.IsEventSubscribed(nameof(OnAuditLogRecordEventForUI));

        public void RegisterEventLoggerForUI()
        {
            // Unsubscribing first keeps this handler attached at most once.
            UnRegisterEventLoggerForUI();
            EventLogger.EventRecordListener += OnAuditLogRecordEventForUI;
            Logger.LogInformation(nameof(DeviceController), nameof(RegisterEventLoggerForUI), $"EventRecordListener++ {Interlocked.Increment(ref RegisterEventLoggerForUICount)}");
        }

        public void UnRegisterEventLoggerForUI()
        {
            // When nothing is subscribed, the counter is reset to zero instead of decremented, so
            // the logged count does not drift.
            if (IsRegisterEventLoggerForUI)
            {
                EventLogger.EventRecordListener -= OnAuditLogRecordEventForUI;
                Logger.LogInformation(nameof(DeviceController), nameof(UnRegisterEventLoggerForUI), $"EventRecordListener-- {Interlocked.Decrement(ref RegisterEventLoggerForUICount)}");
            }
            else
                Interlocked.Exchange(ref RegisterEventLoggerForUICount, 0);
        }

        public bool IsRegisterEventLoggerForCP => EventLogger.IsEventSubscribed(nameof(OnAuditLogRecordEventForCP));

        public void RegisterEventLoggerForCP()
        {
            // Same pattern as the UI listener: unsubscribe, then subscribe, so
            // OnSessionManagerToolCreated can call this on every create.
            UnRegisterEventLoggerForCP();
            EventLogger.EventRecordListener += OnAuditLogRecordEventForCP;
            Logger.LogInformation(nameof(DeviceController), nameof(RegisterEventLoggerForCP), $"EventRecordListener++ {Interlocked.Increment(ref RegisterEventLoggerForCPCount)}");
        }

        public void UnRegisterEventLoggerForCP()
        {
            if (IsRegisterEventLoggerForCP)
            {
                EventLogger.EventRecordListener -= OnAuditLogRecordEventForCP;
                Logger.LogInformation(nameof(DeviceController), nameof(UnRegisterEventLoggerForCP), $"EventRecordListener-- {Interlocked.Decrement(ref RegisterEventLoggerForCPCount)}");
            }
            else
                Interlocked.Exchange(ref RegisterEventLoggerForCPCount, 0);
        }

        /// <summary>
        /// Returns null when no audit file name is configured or when EventLogger has no channel
        /// for it.
        /// </summary>
        public string GetAuditFileFullPath()
        {
            if (!string.IsNullOrWhiteSpace(ClientPolicyInformation.AuditLogFileName))
            {
                return EventLogger.GetChannel(ClientPolicyInformation.AuditLogFileName)?.FileFullPath;
            }

            return null;
        }
        public IEnumerable<string> ReadFileContent(string filename)
        {
            return EventLogger.ReadFileContent(filename);
        }

        /// <summary>
        /// Forwards FileManager and RemoteShell audit records to the matching live tool as an AUDIT
        /// signal, with the record serialized to JSON under AUDIT_JSON. Records for any other
        /// module, or for a tool that is gone, are logged as having no active tool.
        /// </summary>
        protected virtual async void OnAuditLogRecordEventForCP(EventRecord eventRecord)
        {
            Logger.LogVerbose(nameof(DeviceController), nameof(OnAuditLogRecordEventForCP), $"eventRecord = {eventRecord}");

            try
            {
                ITool tool = null;
                if ("FileManager".Equals(eventRecord.moduleName) && fm_tool != null)
                {
                    tool = fm_tool;
                }
                else if ("RemoteShell".Equals(eventRecord.moduleName) && rs_tool != null)
                {
                    tool = rs_tool;
                }

                if (tool != null)
                {
                    var signalMessage = new SignalMessage()
                    {
                        SignalCode = SignalCode.AUDIT,
                        Source = tool.ModuleId,
                        Destination = (ushort)SignalModuleId.CONTROLLER
                    };

                    signalMessage.AddParameter(
                            new SignalMessage.SignalParameter<STRING_UNICODE>("AUDIT_JSON", Newtonsoft.Json.JsonConvert.SerializeObject(eventRecord))
                        );

                    await tool.SendSignalAsync(signalMessage).SuppressContextFlow();
                }
                else
                {
                    Logger.LogError(nameof(DeviceController), nameof(OnAuditLogRecordEventForCP), "No active tool: " + eventRecord.moduleName);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(DeviceController), nameof(OnAuditLogRecordEventForCP), e);
            }
        }

        /// <summary>
        /// Backed by local settings, not a field, so every read and write goes to
        /// SettingsDataContainer.
        /// </summary>
        public ParticipantsList Participants
        {
            get
            {
                return VeltaLio.Configuration.SettingsDataContainer.Local.GetValue<ParticipantsList>("Participants");
            }
            set
            {
                VeltaLio.Configuration.SettingsDataContainer.Local.SetValue<ParticipantsList>("Participants", value);
            }
        }

        public IEnrollmentInfo EnrollmentInfo
        {
            get
            {
                return enrollmentInfo;
            }
        }

        /// <summary>
        /// Compares the new list with the stored one, writes audit alerts for host start, joins,
        /// leaves or a controller transfer, and then stores the new list.
        /// </summary>
        private void UpdateParticipantList(ParticipantsList list)
        {
            string alert = "";
            // With no stored list and two entries, Host_Started is logged for each entry with a
            // non-zero Id. With no stored list and any other length, the later comparisons against
            // null are false, so nothing is logged but the list is still stored.
            if (Participants == null && list.List.Length == 2)
            {
                //Host Started session

                foreach (var item in list.List)
                {
                    if (item.Id != 0)
                    {
                        alert = string.Format(InternationalizationManager.Instance.GetPropertyValue("Host_Started"), item.Name);

                        VeltaLio.Diagnostics.Audit.Extensions.LogEvent(ApListenerEvent.SessionStart, alert);
                        Logger.Log("Host " + item.Name + " has started the session");
                    }
                }
            }
            else if (list.List.Length > Participants?.List.Length)
            {
                // A longer list means every non-zero Id not already stored counts as joined.
                foreach (var item in list.List)
                {
                    if (item.Id != 0)
                    {
                        if (!Participants.List.Any(a => a.Id == item.Id))
                        {
                            alert = string.Format(InternationalizationManager.Instance.GetPropertyValue("Participant_Joined"), item.Name);
                            VeltaLio.Diagnostics.Audit.Extensions.LogEvent(ApListenerEvent.SessionInformative, alert);
                            Logger.Log("Participant " + item.Name + " has joined the session");
                        }
                    }
                }
            }
            else if (Participants?.List.Length > list.List.Length) //Device removed from session
            {
                // A shorter list means every stored non-zero Id missing from the new list counts
                // as left.
                foreach (var item in Participants?.List)
                {
                    if (item.Id != 0)
                    {
                        if (!list.List.Any(a => a.Id == item.Id))
                        {

                            alert = string.Format(InternationalizationManager.Instance.GetPropertyValue("Participant_Left"), item.Name);
                            VeltaLio.Diagnostics.Audit.Extensions.LogEvent(ApListenerEvent.SessionInformative, alert);
                            Logger.Log("Participant " + item.Name + " has left the session");
                        }
                    }
                }
            }
            else if (Participants?.List.Length == list.List.Length)
            {
                //Verify Transfer
                Participant transfered_device = list.List.FirstOrDefault(a => a.Id == list.Activecontroller);
                // For equal sizes, the entry whose Id equals Activecontroller is reported as in
                // control. This happens on every equal-size update, even when the controller did
                // not change.
                if (transfered_device != null)
                {
                    alert = string.Format(InternationalizationManager.Instance.GetPropertyValue("Participant_Transfer"), transfered_device.Name);
                    VeltaLio.Diagnostics.Audit.Extensions.LogEvent(ApListenerEvent.SessionInformative, alert);
                    Logger.Log(transfered_device.Name + " has controlling the device");
                }
            }

            Participants = list;
            // When one loop builds several alerts, each is audited but only the last reaches the
            // UI.
            if (!string.IsNullOrEmpty(alert))
            {
                JMessage request = new JMessage() { Action = "view.alertupdate" };
                request.SetData(new AlertUpdate() { AlertType = (byte)VeltaLio.Tools.RemoteControl.BearerMessages.AlertType.IndicationMessage, Message = alert });
                GetPresentationClient()?.SendAsync(request);
            }
        }

        /// <summary>
        /// Writes begin or finish audit entries for PIN and service-request prompts. For service
        /// requests the event is chosen by module, with a generic event for modules other than file
        /// manager and remote control. Other notification types write no entry.
        /// </summary>
        private void UpdateEventLog(ushort moduleId, UserNotificationType userNotification, bool isBeginEvent, bool status = false)
        {
            if (userNotification == UserNotificationType.EnterAccessCode)
            {
                string msg = isBeginEvent ?
                        VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.EnterAccessCodeBegin, InternationalizationManager.Instance.GetPropertyValue("Initiated")) :
                            status ? VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.EnterAccessCodeFinish, InternationalizationManager.Instance.GetPropertyValue("Allowed")) :
                                    VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.EnterAccessCodeFinish, InternationalizationManager.Instance.GetPropertyValue("Denied"));

                Logger.LogVerbose(nameof(DeviceController), nameof(UpdateEventLog), msg);
            }
            else if (userNotification == UserNotificationType.ServiceRequestUserConsentScreen)
            {
                string msg;
                if (!isBeginEvent)
                {
                    if (!status) // Deny
                    {
                        switch (moduleId)
                        {
                            case (ushort)ToolIdentifier.FileManager:
                                msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestFilesFinish, InternationalizationManager.Instance.GetPropertyValue("Denied"));
                                break;
                            case (ushort)ToolIdentifier.RemoteControl:
                                msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestRCFinish, InternationalizationManager.Instance.GetPropertyValue("Denied"));
                                break;
                            default:
                                msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestGenericFinish, InternationalizationManager.Instance.GetPropertyValue("Denied"));
                                break;
                        }
                    }
                    else
                    {
                        switch (moduleId)
                        {
                            case (ushort)ToolIdentifier.FileManager:
                                msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestFilesFinish, InternationalizationManager.Instance.GetPropertyValue("Allowed"));
                                break;
                            case (ushort)ToolIdentifier.RemoteControl:
                                msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestRCFinish, InternationalizationManager.Instance.GetPropertyValue("Allowed"));
                                break;
                            default:
                                msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestGenericFinish, InternationalizationManager.Instance.GetPropertyValue("Allowed"));
                                break;
                        }
                    }
                }
                else // Begin
                {
                    switch (moduleId)
                    {
                        case (ushort)ToolIdentifier.FileManager:
                            msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestFilesBegin, InternationalizationManager.Instance.GetPropertyValue("Initiated"));
                            break;
                        case (ushort)ToolIdentifier.RemoteControl:
                            msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestRCBegin, InternationalizationManager.Instance.GetPropertyValue("Initiated"));
                            break;
                        default:
                            msg = VeltaLio.Diagnostics.Audit.Extensions.LogEvent(AuthenticationEvent.ServiceRequestGenericBegin, InternationalizationManager.Instance.GetPropertyValue("Initiated"));
                            break;
                    }
                }
                Logger.LogVerbose(nameof(DeviceController), nameof(UpdateEventLog), msg);
            }

            // For any notification type, a denied finish outside a session removes the audit
            // channel and both listeners. Begin events never do this, and neither do allowed
            // finishes.
            if (!IsInSession && !isBeginEvent && !status)
            {
                if (!string.IsNullOrEmpty(ClientPolicyInformation.AuditLogFileName))
                    EventLogger.RemoveChannel(ClientPolicyInformation.AuditLogFileName, true);

                UnRegisterEventLoggerForUI();
                UnRegisterEventLoggerForCP();
            }

            return;
        }

        public async Task SendClipboardData(Communication.Models.ClipboardData data)
        {
            // When rc_tool is null nothing is sent.
            var tool = rc_tool;
            // rc_tool is read once into a local, so a concurrent ToolClosed that nulls the field
            // cannot affect this call.
            if (tool != null)
                await tool.SendClipboardData(data.DataFormat, data.PlainText, data.HtmlText);
        }

        public List<ClipboardFormat> GetClipboardSupportedFormats()
        {
            // Returns null when rc_tool is null.
            return rc_tool?.ClipboardSupportedFormats;
        }

        /// <summary>
        /// Returns true when the handle is unchanged or the server update succeeds. The new handle
        /// is stored before the update and reset to empty if the update reports failure.
        /// </summary>
        public async Task<bool> UpdatePushNotificationHandleAsync(PushNotificationInfo pushNotificationInfo)
        {
            Logger.LogVerbose("DeviceController", "UpdatePushNotificationHandleAsync", "Entry");

            // A null info or a blank handle fails without touching settings, and the finally below
            // is not reached because its try has not begun.
            if (pushNotificationInfo == null || string.IsNullOrWhiteSpace(pushNotificationInfo.PushNotificationHandle))
            {
                Logger.LogError("DeviceController", "UpdatePushNotificationHandleAsync", "PushNotificationInfo cannot be null");
                return false;
            }

            try
            {
                string pushNotificationHandle = SettingsDataContainer.Local.GetValue("PushNotificationHandle");
                if (!string.IsNullOrWhiteSpace(pushNotificationHandle) && pushNotificationHandle.Equals(pushNotificationInfo.PushNotificationHandle))
                {
                    // No changes in push notification handle.
                    Logger.LogInformation("DeviceController", "UpdatePushNotificationHandleAsync", "PushNotificationHandle has not changed");
                    return true;
                }

                // Update PushNotificationHandle
                IEnumerable<ushort> toolIdentifiers = ClientToolFactory.GetRegisteredTools();
                SettingsDataContainer.Local.SetValue<string>("PushNotificationHandle", pushNotificationInfo.PushNotificationHandle);
                if (!await enroller.UpdateDeviceInfoAsync_V2(Services.Environment.GetEnvironment(), toolIdentifiers).ConfigureAwait(false))
                {
                    // Failed. Reset.
                    SettingsDataContainer.Local.SetValue<string>("PushNotificationHandle", string.Empty);
                    Logger.LogError("DeviceController", "UpdatePushNotificationHandleAsync", "UpdateDeviceInfoAsync failed!");
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("DeviceController", "UpdatePushNotificationHandleAsync Exception: ", e.Message);
                return false;
            }
            finally
            {
                // The troubleshooting channel data is refreshed on every path that enters the try,
                // including the unchanged-handle return.
                VeltaLio.Configuration.Troubleshooting.TroubleshootingDataContainer.Local.UpdatePushNotificationChannel();
            }
            return true;
        }
    }
}
