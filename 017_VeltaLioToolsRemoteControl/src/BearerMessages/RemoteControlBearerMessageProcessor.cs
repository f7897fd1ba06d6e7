using System;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Maps a received frame to its remote-control message by class ID and message type. It
    /// returns null on any failure and never throws.
    /// </summary>
    public class RemoteControlBearerMessageProcessor : IBearerMessageProcessor
    {
        public BearerMessage ProcessMessage(byte[] data)
        {
            try
            {
                // Bytes 2 and 3 of the frame carry the message type and class ID. A frame shorter
                // than four bytes throws, which the catch below logs, and the method returns null.
                BearerMsgType msgType = (BearerMsgType)Enum.Parse(typeof(BearerMsgType), data[2].ToString(), true);
                RemoteControlClassID classId = (RemoteControlClassID)Enum.Parse(typeof(RemoteControlClassID), data[3].ToString(), true);

                // A known class ID whose message type matches no branch breaks out of the switch
                // and returns null without logging.
                switch (classId)
                {
                    case RemoteControlClassID.START_STREAMING:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new StartStreamingRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new StartStreamingResponse(null), data);
                        break;
                    case RemoteControlClassID.STOP_STREAMING:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new StopStreamingRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new StopStreamingResponse(null), data);
                        break;
                    case RemoteControlClassID.PAUSE_STREAMING:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new PauseStreamingRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new PauseStreamingResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new PauseStreamingPost(), data);
                        break;
                    case RemoteControlClassID.RESUME_STREAMING:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new ResumeStreamingRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new ResumeStreamingResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new ResumeStreamingPost(), data);
                        break;
                    case RemoteControlClassID.REFRESHRATE:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new RefreshRateRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new RefreshRateResponse(null), data);
                        break;
                    case RemoteControlClassID.COORDINATE:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new ClickCoordinateRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new ClickCoordinateResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new ClickCoordinatePost(), data);
                        break;
                    case RemoteControlClassID.AUTHENTICATION:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new AuthenticateRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new AuthenticateResponse(null), data);
                        break;
                    case RemoteControlClassID.VIRTUAL_KEY:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new VirtualKeyRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new VirtualKeyResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new VirtualKeyPost(), data);
                        break;
                    case RemoteControlClassID.DEVICE_INFO:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new DeviceInfoRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new DeviceInfoResponse(null), data);
                        break;
                    case RemoteControlClassID.FEATURE_CAPABILITY:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new FeatureCapabilityRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new FeatureCapabilityResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new FeatureCapabilityPost(), data);
                        break;
                    case RemoteControlClassID.COORDINATE_EX:
                        if (msgType == BearerMsgType.POST) return Decode(new ClickCoordinatePostEx(), data);
                        break;
                    case RemoteControlClassID.SURVEY:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new PostSessionSurveyRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new PostSessionSurveyResponse(null), data);
                        break;
                    case RemoteControlClassID.CHAT_MESSAGE:
                        if (msgType == BearerMsgType.POST) return Decode(new ChatMessage(), data);
                        break;
                    case RemoteControlClassID.DISCONNECT_REQUEST:
                        if (msgType == BearerMsgType.POST) return Decode(new DisconnectRequest(), data);
                        break;
                    case RemoteControlClassID.CLICK_AND_HOLD:
                        if (msgType == BearerMsgType.POST) return Decode(new ClickAndHoldPost(), data);
                        break;
                    case RemoteControlClassID.SPECIAL_KEY:
                        if (msgType == BearerMsgType.POST) return Decode(new SpecialKeyPost(), data);
                        break;
                    case RemoteControlClassID.GESTURE:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new SwipeGestureRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new SwipeGestureResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new SwipeGesturePost(), data);
                        break;
                    case RemoteControlClassID.DEVICE_EXTENSION:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new DeviceExtensionRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new DeviceExtensionResponse(null), data);
                        break;
                    case RemoteControlClassID.SWITCH_DISPLAY:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new SwitchDisplayRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new SwitchDisplayResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new SwitchDisplaySupport(), data);
                        break;
                    case RemoteControlClassID.DEVICE_STATUS:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new DeviceStatusRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new DeviceStatusResponse(null), data);
                        break;
                    case RemoteControlClassID.ACL:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new AclRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new AclResponse(null), data);
                        break;
                    case RemoteControlClassID.ACL_EXCEPTION:
                        if (msgType == BearerMsgType.POST) return Decode(new AclExceptionPost(), data);
                        break;
                    case RemoteControlClassID.EXECUTE_APP:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new ExecuteApplicationRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new ExecuteApplicationResponse(null), data);
                        break;
                    case RemoteControlClassID.CHAT_UNICODE:
                        if (msgType == BearerMsgType.POST) return Decode(new ChatMessageUnicode(), data);
                        break;
                    case RemoteControlClassID.UNINSTALL_APPLICATION:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new UninstallApplicationRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new UninstallApplicationResponse(null), data);
                        break;
                    case RemoteControlClassID.ACL_OVERRIDE:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new AclOverrideRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new AclOverrideResponse(null), data);
                        break;
                    case RemoteControlClassID.ORIENTATION:
                        if (msgType == BearerMsgType.POST) return Decode(new DeviceOrientationPost(), data);
                        break;
                    case RemoteControlClassID.PING:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new PingRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new PingResponse(null), data);
                        break;
                    case RemoteControlClassID.AUDIT_CONTENT:
                        if (msgType == BearerMsgType.POST) return Decode(new AuditContentPost(), data);
                        break;
                    case RemoteControlClassID.PASSWORD_SCREEN:
                        if (msgType == BearerMsgType.POST) return Decode(new PasswordScreenPost(), data);
                        break;
                    case RemoteControlClassID.DEVICE_INFO_EX:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new DeviceInfoExRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new DeviceInfoExResponse(null), data);
                        break;
                    case RemoteControlClassID.SECURITY_POLICY:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new SecurityPolicyRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new SecurityPolicyResponse(null), data);
                        break;
                    case RemoteControlClassID.SECURITY_NOTIFICATION:
                        if (msgType == BearerMsgType.POST) return Decode(new ClientSecurityNotification(), data);
                        break;
                    case RemoteControlClassID.WHITEBOARD:
                        if (msgType == BearerMsgType.POST) return Decode(new WhiteBoardPost(), data);
                        break;
                    case RemoteControlClassID.APPLYCAPABILITY:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new ApplyCapabilityRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new ApplyCapabilityResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new ApplyCapabilityPost(), data);
                        break;
                    case RemoteControlClassID.WHITEBOARD_CIRCLE:
                        if (msgType == BearerMsgType.POST) return Decode(new WhiteBoardCirclePost(), data);
                        break;
                    case RemoteControlClassID.WHITEBOARD_RECT:
                        if (msgType == BearerMsgType.POST) return Decode(new WhiteBoardRectPost(), data);
                        break;
                    case RemoteControlClassID.WHITEBOARD_FREEHANDTYPE:
                        if (msgType == BearerMsgType.POST) return Decode(new WhiteBoardFreeHandPost(), data);
                        break;
                    case RemoteControlClassID.WHITEBOARD_IMAGE:
                        if (msgType == BearerMsgType.POST) return Decode(new WhiteBoardImagePost(), data);
                        break;
                    case RemoteControlClassID.ALERT:
                        if (msgType == BearerMsgType.POST) return Decode(new AlertPost(), data);
                        break;
                    case RemoteControlClassID.WHITEBOARD_DRAWIMAGE:
                        if (msgType == BearerMsgType.POST) return Decode(new WhiteBoardDrawImagePost(), data);
                        break;
                    case RemoteControlClassID.TEXT_TO_SPEECH:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new TextToSpeechRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new TextToSpeechResponse(null), data);
                        break;
                    case RemoteControlClassID.AUDIO:
                        if (msgType == BearerMsgType.POST) return Decode(new AudioPost(), data);
                        break;
                    case RemoteControlClassID.GET_DEVICE_INFO_PROP:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new GetDeviceInfoPropertyRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new GetDeviceInfoPropertyResponse(null), data);
                        break;
                    case RemoteControlClassID.SNAPSHOT:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new SnapshotRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new SnapshotResponse(null), data);
                        break;
                    case RemoteControlClassID.SET_DEVICE_INFO_PROP:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new SetDeviceInfoPropertyRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new SetDeviceInfoPropertyResponse(null), data);
                        break;
                    case RemoteControlClassID.OPEN_APP:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new OpenApplicationRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new OpenApplicationResponse(null), data);
                        break;
                    case RemoteControlClassID.GET_APP_LIST:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new GetAppListRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new GetAppListResponse(null), data);
                        break;
                    case RemoteControlClassID.TOOLBAR_VISIBILITY:
                        if (msgType == BearerMsgType.POST) return Decode(new SetToolbarVisibilityPost(), data);
                        break;
                    case RemoteControlClassID.IMAGE_FRAME:
                        if (msgType == BearerMsgType.POST) return Decode(new ImageFramePost(), data);
                        break;
                    case RemoteControlClassID.SET_KEY_CODES:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new SetKeyCodesRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new SetKeyCodesResponse(null), data);
                        break;
                    case RemoteControlClassID.SCROLL:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new ScrollRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new ScrollResponse(null), data);
                        break;
                    case RemoteControlClassID.GET_DISPLAYS:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new GetDisplaysRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new GetDisplaysResponse(null), data);
                        break;
                    case RemoteControlClassID.DISPLAY_CHANGED:
                        if (msgType == BearerMsgType.POST) return Decode(new DisplayChanged(), data);
                        break;
                    case RemoteControlClassID.MOUSE:
                        if (msgType == BearerMsgType.POST) return Decode(new MouseEventPost(), data);
                        break;
                    case RemoteControlClassID.CURSOR_CHANGED:
                        if (msgType == BearerMsgType.POST) return Decode(new CursorChangedPost(), data);
                        break;
                    case RemoteControlClassID.IMAGE_FRAME_ACK:
                        if (msgType == BearerMsgType.POST) return Decode(new ImageFramePostAck(), data);
                        break;
                    case RemoteControlClassID.GET_KEYBOARD_LAYOUT_MAPPING:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new GetKeyboardLayoutMappingRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new GetKeyboardLayoutMappingResponse(null), data);
                        break;
                    case RemoteControlClassID.REQUEST_FEATURE:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new RequestFeatureRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new RequestFeatureResponse(null), data);
                        break;
                    case RemoteControlClassID.REVOKE_FEATURE:
                        if (msgType == BearerMsgType.POST) return Decode(new RevokeFeaturePost(), data);
                        break;
                    case RemoteControlClassID.RESET_STREAMING:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new ResetStreamingRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new ResetStreamingResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new ResetStreamingPost(), data);
                        break;
                    case RemoteControlClassID.STREAMING_METRICS:
                        if (msgType == BearerMsgType.POST) return Decode(new StreamingMetrics(), data);
                        break;
                    case RemoteControlClassID.CLIPBOARD_MESSAGE:
                        if (msgType == BearerMsgType.POST) return Decode(new ClipboardMessagePost(), data);
                        break;
                    case RemoteControlClassID.CODEC_PARAMETERS_CHANGED:
                        if (msgType == BearerMsgType.POST) return Decode(new CodecParametersChangedPost(), data);
                        break;
                    case RemoteControlClassID.TIME_SYNC:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new TimeSyncRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new TimeSyncResponse(null), data);
                        break;
                    case RemoteControlClassID.SCREEN_PREVIEW_CONTROL:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new ScreenPreviewControlRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new ScreenPreviewControlResponse(null), data);
                        break;
                    case RemoteControlClassID.OPTIMIZE_STREAMING:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new OptimizeStreamingRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new OptimizeStreamingResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new OptimizeStreamingPost(), data);
                        break;
                    case RemoteControlClassID.DISPLAY_SETTINGS:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new DisplaySettingsRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new DisplaySettingsResponse(null), data);
                        else if (msgType == BearerMsgType.POST) return Decode(new DisplaySettingsPost(), data);
                        break;
                    case RemoteControlClassID.CURTAIN_MODE:
                        if (msgType == BearerMsgType.REQUEST) return Decode(new CurtainModeRequest(), data);
                        else if (msgType == BearerMsgType.RESPONSE) return Decode(new CurtainModeResponse(null), data);
                        break;
                    case RemoteControlClassID.WEBRTC_SIGNAL:
                        if (msgType == BearerMsgType.POST) return Decode(new WebRTCSignalPost(), data);
                        break;
                    default:
                        Logger.Log("RemoteControlBearerMessageProcessor.ProcessMessage: Not Implemented: " + classId.ToString(), "ERROR");
                        return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("RemoteControlBearerMessageProcessor.ProcessMessage: " + ex, "EXCEPTION");
            }

            return null;
        }

        private static BearerMessage Decode(BearerMessage msg, byte[] data)
        {
            msg.Parse(data);
            return msg;
        }
    }
}
