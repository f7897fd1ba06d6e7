/*
 * Handles incoming bearer messages for a remote-control session and builds the capability data and
 * codec settings sent back to the client. Each handler checks the message type, casts the message
 * to its concrete request or post class, and either replies through SendAsync or updates shared
 * session state such as featureRequest, RemoteControlAlert, RemoteControlElevateType and
 * SelectedCodecControlType. GetFeatureCapability assembles the capability object from the display
 * capture, input injector and security descriptor service, and HandleResetStreaming serializes it
 * to XML for the client. UpdateCodecParametersBasedOnImageLevel writes frame rate, bitrate,
 * grayscale and scale into every supported encoding's parameter list and hands the result to
 * SetCodecInfo. The macOS helpers log and swallow exceptions, returning their default value
 * instead.
 */
using VeltaLio.Tools.RemoteControl;

using VeltaLio.Configuration;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.InputDevices;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.InputDevices.Keyboards;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Keys;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Streaming;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.WhiteBoard.Images;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.WhiteBoard.Shapes;
using VeltaLio.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using VeltaLio.Tools.ProtocolStack;
namespace VeltaLio.Device.Tools
{
    public partial class RemoteControl : IRemoteControlClientTool
    {
        #region Handler methods

        /// <summary>
        /// Handles the incoming remote control request for authorization or other modes
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private async Task HandleRequestAuthOtherModes(BearerMessage msg)
        {
            // The request is stored in the featureRequest field before the mode check, so it is
            // kept even when the mode is Normal and nothing else happens.
            featureRequest = (RequestFeatureRequest)msg;
            Logger.Log(@"RemoteControl.OnMessageReceived: REQUEST_FEATURE - FeatureId : " + featureRequest.FeatureId);
            // In Normal mode no feature request is answered or raised.
            if (RemoteControlMode != RemoteControlMode.Normal)
            {
                // Snapshot, record and clipboard requests are answered at once only when their
                // Is...Allowed flag is set; the reply carries whether the matching security
                // descriptor action is supported.
                ElevateRequestType elevateType = GetRequestedFeatureType(featureRequest.FeatureId);
                if (elevateType == ElevateRequestType.SnapshotRequest && IsSnapshotAllowed)
                {
                    await ElevateFeatureResponse((int)elevateType, Auth.SecurityDescriptor.SecurityDescriptorService.Instance
                        .IsFeatureSupportedSecurityDescriptor(Auth.SecurityDescriptor.RemoteControlActions.CQAllowed)).SuppressContextFlow();
                }
                else if (elevateType == ElevateRequestType.RecordRequest && IsRecordAllowed)
                {
                    await ElevateFeatureResponse((int)elevateType, Auth.SecurityDescriptor.SecurityDescriptorService.Instance
                        .IsFeatureSupportedSecurityDescriptor(Auth.SecurityDescriptor.RemoteControlActions.RQAllowed)).SuppressContextFlow();
                }
                else if (elevateType == ElevateRequestType.ClipboardRequest && IsClipboardAllowed)
                {
                    await ElevateFeatureResponse((int)elevateType, Auth.SecurityDescriptor.SecurityDescriptorService.Instance
                        .IsFeatureSupportedSecurityDescriptor(Auth.SecurityDescriptor.RemoteControlActions.ClipboardSync)).SuppressContextFlow();
                }
                else
                {
                    // Any other request, or one of the three above whose flag is off, falls
                    // through to this branch: the policy is switched to Authentication, the client
                    // is notified, and the request is raised as an elevate event for a later
                    // decision.
                    ClientPolicyInformation.ClientSecurityPolicyType = (int)ClientSecurityPolicyType.Authentication;
                    await SendSecurtiyNotificationAsync(ClientSecurityPolicyType.Authentication, ((ElevateRequestType)elevateType).ToString());

                    // The sequence number goes with the event so the eventual answer can be
                    // matched to this request, and RemoteControlElevateType keeps the pending
                    // type.
                    NotifyElevateRequestEvent(featureRequest.SequenceNumber, (int)elevateType);
                    RemoteControlElevateType = elevateType;

                    Logger.Log(@"RemoteControl.OnMessageReceived: REQUEST_FEATURE - ElevateType : " + ((ElevateRequestType)elevateType).ToString());
                }
            }
        }

        private void HandleAlert(BearerMessage msg)
        {
            // Only POST alerts are handled; any other message type is ignored.
            if (msg.MessageType == BearerMsgType.POST)
            {
                AlertPost alertMessage = (AlertPost)msg;
                Logger.Log(@"RemoteControl.OnMessageReceived: ALERT - AlertType : " + ((AlertType)alertMessage.AlertType).ToString());
                // The alert value is stored before the event fires, so subscribers that read
                // RemoteControlAlert see the new value.
                RemoteControlAlert = alertMessage.AlertType;
                NotifyAlertUpdateEvent(alertMessage.AlertType);
            }
        }

        private async Task HandleResetStreaming(BearerMessage msg)
        {
            // Only a GET_REQUEST gets the direct ResetStreamingResponse, with responseCode 0, and
            // it is sent before the capability post.
            if (msg.MessageType == BearerMsgType.GET_REQUEST)
            {
                ResetStreamingRequest request = (ResetStreamingRequest)msg;
                var response = new ResetStreamingResponse(request);
                response.responseCode = 0;

                Logger.Log($"RemoteControl.OnMessageReceived: RESET_STREAMING req.displayId = {request.displayId}");
                await SendAsync(response)
                    .SuppressContextFlow();
            }

            // Both GET_REQUEST and POST go on to resend capabilities, post a reset, schedule a
            // full frame and send the disk encryption alert, in that order.
            if (msg.MessageType == BearerMsgType.GET_REQUEST || msg.MessageType == BearerMsgType.POST)
            {
                FeatureCapabilityPost post = new FeatureCapabilityPost();
                // This new instance is replaced on the next line by the result of
                // GetFeatureCapability.
                FeatureCapability featureCapability = new FeatureCapability();

                featureCapability = GetFeatureCapability();
                // GetFeatureCapability sets ProtocolVersion to "1.0"; it is overwritten here to
                // "2.1" before serializing, so the client receives "2.1" on this path.
                featureCapability.ProtocolVersion = "2.1";
                post.capabilityList.Data = VeltaLio.Serialization.Xml.Serialize<FeatureCapability>(featureCapability);
                await SendAsync(post)
                    .SuppressContextFlow();

                ResetStreamingPost reset = new ResetStreamingPost();
                reset.responseCode = 0;
                await SendAsync(reset)
                    .SuppressContextFlow();

                // The full frame runs on a thread-pool task after a fixed 3000 ms sleep and is not
                // awaited, so the method continues to the disk encryption alert without waiting;
                // with no streamer for currentDisplayID the null-conditional call does nothing.
                _ = Task.Run(() =>
                {
                    Thread.Sleep(3000);
                    GetScreenStreamer(currentDisplayID, false)?.SendFullFrame();
                    });

                // Send disk encryption status alert
                await SendDiskEncryptionStatusAsync()
                    .SuppressContextFlow();
            }
        }

        private void HandleImageFrame(BearerMessage msg)
        {
            if (msg.MessageType == BearerMsgType.POST)
            {
                // A POST asks for a full frame of the current display; if GetScreenStreamer
                // returns null nothing is sent.
                GetScreenStreamer(currentDisplayID, false)?.SendFullFrame();
            }
        }

        private void HandleClipboardMessage(BearerMessage msg)
        {
            // The pattern match both casts and null-checks, and clipboard data is processed only
            // while the session is in the Control state; in any other state it is dropped.
            if (msg is ClipboardMessagePost res && msg.MessageType == BearerMsgType.POST && RemoteControlState == RemoteControlState.Control)
            {
                ProcessClipboardMessage(res);
            }
        }

        /// <summary>
        /// Handles the incoming Time Synchronization Message.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private async Task HandleTimeSync(BearerMessage msg)
        {
            // A GET_REQUEST is answered with the request's data plus this side's transmit time in
            // milliseconds since the epoch.
            if (msg.MessageType == BearerMsgType.GET_REQUEST)
            {
                var res = new TimeSyncResponse((TimeSyncRequest)msg);
                res.Data.TimestampTransmitMilliSeconds = TimeSyncRequest.GetUtcNowMillisecondsFromEpoch();
                await SendAsync(res).SuppressContextFlow();
            }
            else if (msg.MessageType == BearerMsgType.GET_RESPONSE)
            {
                // A GET_RESPONSE is the reply to this side's own request; its three timestamps
                // plus the local arrival time, taken here, are passed to TimeSyncConsole in
                // originate, receive, transmit, arrival order.
                var res = (TimeSyncResponse)msg;
                TimeSyncConsole.SetTimestamps(res.Data.TimestampOriginateMilliSeconds,
                    res.Data.TimestampReceiveMilliSeconds,
                    res.Data.TimestampTransmitMilliSeconds,
                    TimeSyncRequest.GetUtcNowMillisecondsFromEpoch());
            }
        }
        #endregion Handler methods

        #region Codec parameters handling
        /// <summary>
        /// Width and height default to 0, meaning unknown; only the Speed branch uses them, to test
        /// its 0.5 scale.
        /// </summary>
        private void UpdateCodecParametersBasedOnImageLevel(int level, int displayWidth = 0, int displayHeight = 0)
        {
            CodecInfo codecInfo = new CodecInfo();
            // The int level is cast to QualityLevel; a value matching no case goes to default, and
            // SetCodecInfo then receives a fresh CodecInfo with no items or control type filled in
            // here.
            var imageLevel = (ExperienceController.QualityLevel)level;

            switch (imageLevel)
            {
                case ExperienceController.QualityLevel.Quality:
                    // The SelectedCodecControlType field is also updated, so later calls to
                    // GetFeatureCapability report the same control type.
                    SelectedCodecControlType = CodecInfo.CodecControlType.Static;
                    codecInfo.SelectedCodecControlType = SelectedCodecControlType;
                    codecInfo.Items = GetAllSupportedEncodingsParameters();

                    // Quality keeps full scale with the high bitrate: 16 fps at 3,500,000 bps,
                    // grayscale off, scale 1.0, under Static control.
                    int fpsQuality = 16;
                    int bitrateQuality = 3500000;

                    // Quality level default values
                    SetCodecParameters(codecInfo.Items, fpsQuality, bitrateQuality, "false",
                        1.0f);
                    break;

                case ExperienceController.QualityLevel.Balanced:
                    SelectedCodecControlType = CodecInfo.CodecControlType.Dynamic;
                    codecInfo.SelectedCodecControlType = SelectedCodecControlType;
                    codecInfo.Items = GetAllSupportedEncodingsParameters();

                    // Balanced has the same frame rate and scale as Quality but a fifth of the
                    // bitrate, 700,000 bps, under Dynamic control.
                    int fpsBalanced = 16;
                    int bitrateBalanced = 700000;

                    SetCodecParameters(codecInfo.Items, fpsBalanced, bitrateBalanced, "false",
                        1.0f); // Balanced level default values
                    break;

                case ExperienceController.QualityLevel.Speed:
                    SelectedCodecControlType = CodecInfo.CodecControlType.Dynamic;
                    codecInfo.SelectedCodecControlType = SelectedCodecControlType;
                    codecInfo.Items = GetAllSupportedEncodingsParameters();

                    // These defaults must stay cross-platform compatible for H264 encoding.
                    int fpsHighSpeed = 8;
                    // Speed halves the frame rate to 8 fps, turns grayscale on, and tries a 0.5
                    // scale.
                    int bitrateHighSpeed = 700000;
                    float scaleFactor = 0.5f; // Constant speed mode scale

                    // The passed size is preferred; if either side is 0 or negative, the active
                    // display's bounds are used instead.
                    int vWidth = displayWidth;
                    int vHeight = displayHeight;
                    if (vWidth <= 0 || vHeight <= 0)
                    {
                        var display = GetActiveDisplay();
                        if (display != null)
                        {
                            vWidth = display.Bounds.Size.Width;
                            vHeight = display.Bounds.Size.Height;
                        }
                    }
                    // If the size is still unknown the suitability test is skipped and 0.5 is
                    // kept; if it is known and the scaled size fails the H264 check, the scale
                    // falls back to 1.0.
                    if (vWidth > 0 && vHeight > 0 &&
                        !Encoders.CodecParametersUtils.IsResolutionDirectlySuitableForH264Encoding(vWidth, vHeight, scaleFactor))
                    {
                        Logger.LogWarning(nameof(RemoteControl), nameof(UpdateCodecParametersBasedOnImageLevel),
                            $"Speed mode scale {scaleFactor} is not compatible with resolution {vWidth}x{vHeight}. Falling back to 1.0f scale.");
                        scaleFactor = 1.0f;
                    }
                    SetCodecParameters(codecInfo.Items, fpsHighSpeed, bitrateHighSpeed, "true", scaleFactor);
                    break;

                case ExperienceController.QualityLevel.Adaptive:
                    SelectedCodecControlType = CodecInfo.CodecControlType.Dynamic;
                    codecInfo.SelectedCodecControlType = SelectedCodecControlType;
                    codecInfo.Items = GetAllSupportedEncodingsParameters();
                    // Current encoder options or defaults
                    var encoderOptions = activeScreenStreamer?.CurrentEncoderOptions;
                    int fpsAdaptive = encoderOptions?.FrameRate ?? 16;
                    int bitrateAdaptive = encoderOptions?.Bitrate ?? 700000;
                    float adaptiveScale = encoderOptions?.ScaleFactor ?? 1.0f;
                    // The bool is lowercased to match the other branches' literals, so false
                    // becomes "False" and then "false".
                    string useGrayscale = (encoderOptions?.UseGrayscale ?? false).ToString().ToLower();
                    SetCodecParameters(codecInfo.Items, fpsAdaptive, bitrateAdaptive, useGrayscale, adaptiveScale);
                    break;

                default:
                    break;
            }

            // The codec info is applied for every level, including unrecognised ones.
            SetCodecInfo(codecInfo);
        }

        /// <summary>
        /// Mutates the given parameter objects in place; each codec's list is searched by exact
        /// name, and a parameter that is absent from a codec is skipped rather than added.
        /// </summary>
        private static void SetCodecParameters(List<CodecParameters> codecParametersList, int fps, int bitrate, string useGrayscale, float scalingFactor)
        {
            foreach (var codecParameters in codecParametersList.Select(item => item.Parameters))
            {
                var fpsParam = codecParameters.Find(x => x.Name == "selected-frame-rate");
                if (fpsParam != null)
                {
                    fpsParam.Value = $"{fps}";
                }

                var bitrateParam = codecParameters.Find(x => x.Name == "selected-bitrate-bps");
                if (bitrateParam != null)
                {
                    bitrateParam.Value = $"{bitrate}";
                }

                var grayscaleParam = codecParameters.Find(x => x.Name == "use-grayscale");
                if (grayscaleParam != null)
                {
                    grayscaleParam.Value = useGrayscale;
                }

                var scalingFactorParam = codecParameters.Find(x => x.Name == "selected-scaling-factor");
                if (scalingFactorParam != null)
                {
                    // Invariant culture keeps the decimal point stable, so 0.5 is written as "0.5"
                    // and not "0,5" under locales that use a comma.
                    scalingFactorParam.Value = scalingFactor.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        #endregion
        protected void OnImageAckReceived(ImageFramePostAck ack)
        {
            // With no subscribers the null-conditional invoke does nothing.
            ImageAckReceived?.Invoke(ack);
        }

        /// <summary>
        /// Check whether macOS screen saver active.
        /// Only apply on MAC
        /// </summary>
        /// <returns></returns>
        private bool IsScreenLockedForMac()
        {
            Logger.LogVerbose(nameof(RemoteControl), nameof(IsScreenLockedForMac), "Enter");
            // Defaults to false, which is also the result on non-macOS platforms and when the
            // capture call throws.
            bool isScreenLocked = false;

            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    isScreenLocked = displayCapture.IsScreenLocked();
                    Logger.LogInformation(nameof(RemoteControl), nameof(IsScreenLockedForMac), $"IsScreenLocked: {isScreenLocked}");
                }
            }
            catch (Exception x)
            {
                Logger.LogError(nameof(RemoteControl), nameof(IsScreenLockedForMac), x);
            }
            return isScreenLocked;
        }

        /// <summary>
        /// Check whether screen recording permission is on for MAC.
        /// Only apply on MAC. By default, return true for other platforms.
        /// </summary>
        /// <returns></returns>
        private bool GetDisplayCapturePrivacyStatusForMac()
        {
            // Starts false, so an exception on macOS reports the permission as off; non-macOS
            // platforms return true.
            bool isDisplayCapturePrivacyEnabled = false;

            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    isDisplayCapturePrivacyEnabled = displayCapture.GetIsDisplayCaptureSecurityEnabled();
                    Logger.LogInformation(nameof(RemoteControl), nameof(GetDisplayCapturePrivacyStatusForMac), $"GetIsDisplayCaptureSecurityEnabled: {isDisplayCapturePrivacyEnabled}");
                }
                else
                {
                    isDisplayCapturePrivacyEnabled = true;
                }
            }
            catch (Exception x)
            {
                Logger.LogError(nameof(RemoteControl), nameof(GetDisplayCapturePrivacyStatusForMac), x);
            }

            return isDisplayCapturePrivacyEnabled;
        }

        /// <summary>
        /// Check whether need to show screen recording steps on MAC
        /// Only apply on MAC
        /// </summary>
        /// <returns></returns>
        private bool ShouldShowScreenRecordingStepsForMac()
        {
            // Stays false on non-macOS platforms and when the capture call throws.
            bool shouldShowScreenRecordingSteps = false;
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) // check whether need to show the steps of screen recording permissions
                {
                    shouldShowScreenRecordingSteps = displayCapture.ShouldShowScreenRecordingSteps();
                    Logger.LogInformation(nameof(RemoteControl), nameof(ShouldShowScreenRecordingStepsForMac), $"ShouldShowScreenRecordingStepsForMac: {shouldShowScreenRecordingSteps}");
                }
            }
            catch (Exception x)
            {
                Logger.LogError(nameof(RemoteControl), nameof(ShouldShowScreenRecordingStepsForMac), x);
            }
            return shouldShowScreenRecordingSteps;
        }

        /// <summary>
        /// Send disk encryption status alert to management console using SendAlertInMessageAsync
        /// Only applicable on macOS
        /// </summary>
        private async Task SendDiskEncryptionStatusAsync()
        {
            try
            {
                // Other platforms send nothing, and any exception is logged and not rethrown, so
                // HandleResetStreaming continues.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // Call IsEnabled method (Mac only)
                    bool isEncrypted = Environment.DiskEncryption.IsEnabled();

                    // An encrypted disk sends the MacDisableFirewallVaultAdvice alert and an
                    // unencrypted one sends MacEnableFirewallVaultAdvice.
                    if (isEncrypted)
                    {
                        Logger.LogInformation(nameof(RemoteControl), nameof(SendDiskEncryptionStatusAsync), "Environment.DiskEncryption.IsEnabled: true");
                        await SendAlertInMessageAsync((int)AlertType.MacDisableFirewallVaultAdvice).SuppressContextFlow(); 
                    }
                    else
                    {
                        Logger.LogInformation(nameof(RemoteControl), nameof(SendDiskEncryptionStatusAsync), "Environment.DiskEncryption.IsEnabled: false");
                        await SendAlertInMessageAsync((int)AlertType.MacEnableFirewallVaultAdvice).SuppressContextFlow(); 
                    }
                }
                // No alert is sent for other platforms - silent skip
                
            }
            catch (Exception x)
            {
                Logger.LogError(nameof(RemoteControl), nameof(SendDiskEncryptionStatusAsync), x);
            }
        }

        /// <summary>
        /// Unlike the helpers above, this has no platform check of its own; the alert goes out
        /// through SendAlertAsync only when the injector reports input-event security as off, and
        /// failures are logged and swallowed.
        /// </summary>
        private async Task CheckInjectSecurityPermissionAsync()
        {
            try
            {
                bool isEventSecurityEnabled = inputInjector.GetIsInputEventSecurityEnabled();
                Logger.LogVerbose(nameof(RemoteControl), nameof(CheckInjectSecurityPermissionAsync), $"IsInputEventSecurityEnabled: {isEventSecurityEnabled}");

                if (!isEventSecurityEnabled)
                {
                    await SendAlertAsync((int)AlertType.MacSecurityPermissionForInputInjection).SuppressContextFlow();
                }
            }
            catch (Exception x)
            {
                Logger.LogError(nameof(RemoteControl), nameof(CheckInjectSecurityPermissionAsync), x);
            }

        }


        /// <summary>
        /// Explicit interface implementation; each call returns a new processor instance.
        /// </summary>
        IBearerMessageProcessor IClientTool.CreateBearerMessageProcessor()
        {
            return new RemoteControlBearerMessageProcessor();
        }
        /// <summary>
        /// Builds a 10-character PIN from digits and lowercase letters and stores it in
        /// generatedPIN.
        /// </summary>
        private void GeneratePin()
        {
            string pin = string.Empty;
            try
            {
                using (RandomNumberGenerator ran = RandomNumberGenerator.Create())
                {
                    int type = 0;
                    // Each of the 10 passes appends exactly one character, because every value in
                    // the drawn range 1..35 falls into one of the two branches.
                    for (int i = 1; i <= 10; i++)
                    {
                        // NextSecureInt excludes its upper bound, so type is 1..35: values 1..10
                        // give a digit and 11..35 give a letter, about 10 to 25 odds.
                        type = NextSecureInt(ran, 1, 36);
                        if (type >= 1 & type <= 10)
                        {
                            // Codes 48..57 are '0'..'9'.
                            pin = pin + Convert.ToChar(NextSecureInt(ran, 48, 58)).ToString();
                        }
                        if (type >= 11 & type <= 36)
                        {
                            // Codes 97..122 are 'a'..'z'.
                            pin = pin + Convert.ToChar(NextSecureInt(ran, 97, 123)).ToString();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Logger.LogError(nameof(RemoteControl), nameof(generatedPIN), "MsgListener.GeneratePin"
                    + x.Message);
            }
            // Runs even after an exception, so generatedPIN receives whatever characters were
            // built before the failure, possibly an empty string.
            generatedPIN = pin;

        }

        /// <summary>
        /// Returns a uniform value in [minValue, maxValue) by rejection sampling; maxValue must
        /// exceed minValue, since a range of 0 makes the modulo throw DivideByZeroException.
        /// </summary>
        private static int NextSecureInt(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            uint range = (uint)(maxValue - minValue);
            // limit is the largest multiple of range that fits in a uint. For range 10,
            // uint.MaxValue % 10 is 5, so limit is 4294967290 and the values 0..4294967289 split
            // evenly into ten residues.
            uint limit = uint.MaxValue - uint.MaxValue % range;
            byte[] buffer = new byte[4];
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);
            return minValue + (int)(value % range);
        }

        private FeatureCapability GetFeatureCapability()
        {
            var fc2 = new FeatureCapability();

            // ProtocolVersion "1.0" set here is replaced with "2.1" by HandleResetStreaming before
            // sending.
            fc2.Version = "2.3";
            fc2.ProtocolVersion = "1.0";
            fc2.isAuthRequired = false;
            // By the bit meanings in the comment, 3 is 0x01 | 0x02, so both PIN and code are
            // advertised.
            fc2.AuthMode = 3; //0x01 for PIN, 0x02 for code.
            fc2.rc.snapshot.mode = ConsentMode.ISCREEN;
            fc2.rc.recording.mode = ConsentMode.ISCREEN;

            // The null-conditional covers only a null Environment, not a null SystemInformation.
            fc2.device.os.Name = Environment?.SystemInformation.OperatingSystem;
            fc2.device.os.Version = Environment?.SystemInformation.OperatingSystemVersion;
            fc2.device.ScreenHeight = displayCapture.PrimaryDisplayResolution.Height;
            fc2.device.ScreenWidth = displayCapture.PrimaryDisplayResolution.Width;
            fc2.rc.multidisplay.supported = true;  //Always set true on server side since protocal 2.2, let client to determin whether requst next display on multi-display.

            // streaming codec info
            fc2.rc.streaming.items.Add(StreamingElementsEnum.JPEG);
            fc2.rc.streaming.items.Add(StreamingElementsEnum.JPEGDELTA);
            fc2.rc.streaming.supported = true;

            // gesture is true only when a touch injector exists and reports unsupported; a null
            // Touch gives false, because null == false is false.
            fc2.rc.touch.gesture = inputInjector.Touch?.Supported == false; // Indicates whether to support touch command or gesture command;

            fc2.rc.touch.supported = Auth.SecurityDescriptor.SecurityDescriptorService.Instance
                .IsFeatureSupportedSecurityDescriptor(Auth.SecurityDescriptor.RemoteControlActions.TouchInjectActions);

            fc2.rc.touch.pressAndHold = true; //if false, client just support single touch command
            // A missing mouse injector reports both mouse and right-click as unsupported.
            fc2.rc.mouse.supported = inputInjector.Mouse?.Supported ?? false;
            fc2.rc.mouse.rightClick = inputInjector.Mouse?.Supported ?? false;
            fc2.rc.scroll.supported = true;
            
            fc2.rc.keys.asciiSupported = true;
            fc2.rc.keys.unicodeSupported = true;
            fc2.rc.keys.keymapping = new KeyMapping() { supported = true, encoding = 0x1 };

            // A single default keyboard with id -1 is the only one advertised.
            fc2.rc.inputdevices.keyboards.keyboard.Add(new Keyboard() { id = -1, name = "default" });

            AddControlKeys(fc2);
            AddNavigationKeys(fc2);

            // codec info
            fc2.rc.codecs.items.AddRange(GetSupportedCodecs());
            fc2.rc.codecInfo = new CodecInfo();
            // Reports the control type last chosen by UpdateCodecParametersBasedOnImageLevel.
            fc2.rc.codecInfo.SelectedCodecControlType = SelectedCodecControlType;

            // encodings parameters
            fc2.rc.codecInfo.Items.AddRange(GetAllSupportedEncodingsParameters());

            // image settings
            fc2.rc.imgSupport.byteOrder = (ImageByteOrder)displayCapture.BitmapOrientation;
            fc2.rc.imgSupport.orientations = (ScreenOrientations)displayCapture.SupportedDisplayOrientations;
            // Resize is off on Linux; elsewhere it needs either bitmap scaling in the capture, or
            // no bitmap encoding in the capture together with scaling in the imaging component.
            fc2.rc.imgSupport.resize.supported = !RuntimeInformation.IsOSPlatform(OSPlatform.Linux) &&
                                                 (displayCapture.IsBitmapScalingSupported ||
                                                  (!displayCapture.IsBitmapEncodingSupported && imaging.IsScalingSupported));
            fc2.rc.imgSupport.resize.level = 1;
            
            // image settings and ExperienceController
            fc2.rc.imgSupport.resolution.supported = !RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
            fc2.rc.experienceController.supported = !RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
            // Reports the stored quality level, or Quality when no setting exists.
            fc2.rc.experienceController.level = SettingsDataContainer.Local.GetDefaultValueIfNotExists(ImageQualityLevelKey, (int)ExperienceController.QualityLevel.Quality);
            fc2.rc.optimizeStreaming.supported = !RuntimeInformation.IsOSPlatform(OSPlatform.Linux); // Linux does not support optimize streaming

            // Display settings are offered only on Windows, and each flag also needs the capture's
            // matching setting enabled.
            fc2.rc.displaySettings.supported = RuntimeInformation.IsOSPlatform(OSPlatform.Windows); // Only Windows supports display settings
            fc2.rc.displaySettings.SystemAnimation = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && displayCapture.IsSystemAnimationEnabled;
            fc2.rc.displaySettings.WindowContent = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && displayCapture.IsWindowContentEnabled;
            fc2.rc.displaySettings.Wallpaper = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && displayCapture.IsWallpaperEnabled;

            SetWhiteboardSupport(fc2);
            // device extension
            fc2.rc.deviceExtension.supported = true; // always support if any items can be expected to be sent
            // Camera is always added here, before AddDeviceExtensions adds any further items.
            fc2.rc.deviceExtension.items.Add(VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.DeviceExtension.DeviceExtensionEnum.Camera);

            AddDeviceExtensions(fc2);

            SetClipboardSupport(fc2);
            // Screen preview is offered only on Windows, as 200-pixel-wide JPEG thumbnails at 1
            // fps.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                fc2.rc.screenPreview.Supported = true;
                fc2.rc.screenPreview.Format = "image/jpeg";
                fc2.rc.screenPreview.DefaultThumbnailWidth = 200;
                fc2.rc.screenPreview.DefaultFps = 1;
            }
            else
            {
                fc2.rc.screenPreview.Supported = false;
            }

            // Curtain mode is Windows-only; advanced keyboard is offered on every platform except
            // Linux.
            fc2.rc.curtainMode.supported = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            fc2.rc.advancedKeyboard.supported = !RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

            return fc2;
        }

        /// <summary>
        /// Appends to the existing list, so calling it twice on the same object adds duplicate
        /// entries.
        /// </summary>
        private static void AddControlKeys(FeatureCapability fc2)
        {
            fc2.rc.keys.ctrlKeys.items.Add(CtrlKeysEnum.ctrlF5);
            fc2.rc.keys.ctrlKeys.items.Add(CtrlKeysEnum.ctrlAltDel);
            fc2.rc.keys.ctrlKeys.items.Add(CtrlKeysEnum.altTab);
            fc2.rc.keys.ctrlKeys.items.Add(CtrlKeysEnum.altF4);
            fc2.rc.keys.ctrlKeys.supported = true;
        }

        private static void AddNavigationKeys(FeatureCapability fc2)
        {
            fc2.rc.keys.navigationKeys.supported = true;
            // Navigation keys are sent as single presses; press-and-hold is not advertised.
            fc2.rc.keys.navigationKeys.pressAndHold = false;
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.keyHome);
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.keyLeft);
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.KeyRight);
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.KeyDown);
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.KeyUp);
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.keyEnd);
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.keyEsc);
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.keyBackspace);
            fc2.rc.keys.navigationKeys.items.Add(NavKeysEnum.KeyDel);
        }

        private void SetWhiteboardSupport(FeatureCapability fc2)
        {
            // Whiteboard needs both capture support and the overlay-drawing security action;
            // otherwise no shape or image items are added.
            fc2.rc.whiteboard.supported = displayCapture.IsWhiteboardSupported && 
                                          Auth.SecurityDescriptor.SecurityDescriptorService.Instance
                                              .IsFeatureSupportedSecurityDescriptor(Auth.SecurityDescriptor.RemoteControlActions.OverlayDrawingAndAnnotation);

            if (fc2.rc.whiteboard.supported)
            {
                // set shape support
                fc2.rc.whiteboard.shapes.supported = true;
                // Five shape kinds are listed: line, text, rectangle, arc and polygon.
                fc2.rc.whiteboard.shapes.items.Add(DrawingItems.DrawLine);
                fc2.rc.whiteboard.shapes.items.Add(DrawingItems.DrawText);
                fc2.rc.whiteboard.shapes.items.Add(DrawingItems.DrawRectangle);
                fc2.rc.whiteboard.shapes.items.Add(DrawingItems.DrawArc);
                fc2.rc.whiteboard.shapes.items.Add(DrawingItems.DrawPolygon);

                // set image support
                fc2.rc.whiteboard.images.supported = true;
                // PNG is the only image format advertised for the whiteboard.
                fc2.rc.whiteboard.images.items.Add(ImageItems.Png);
            }
        }
    }
}
