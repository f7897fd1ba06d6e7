/*
 * Gives each remote control message class a byte identifier, then gives some of those identifiers
 * other names through four alias enums in two namespaces. Each alias member is initialized from a
 * RemoteControlClassID member, so it carries the same byte and follows that member if its value
 * changes. A cast between an alias and RemoteControlClassID keeps the number, so
 * (RemoteControlClassID)MessageClassIDs.CurtainModeRequest yields CURTAIN_MODE, 94. The numbering
 * has gaps, and a cast from an unassigned byte still succeeds, leaving a value with no name.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Remote control class id defination.
    /// </summary>
    public enum RemoteControlClassID : byte
    {
        /// <summary>
        /// The byte underlying type limits every ID to the range 0 through 255.
        /// </summary>
        START_STREAMING = 0,

        STOP_STREAMING = 1,

        PAUSE_STREAMING = 2,

        RESUME_STREAMING = 3,

        IMAGE = 4,

        KEYBOARD_CHAR = 5,

        KEYBOARD_STRING = 6,

        REFRESHRATE = 7,

        COORDINATE = 8,

        IMAGE_FORMAT = 9,

        IMAGE_LEVEL = 10,

        IMAGE_INFO = 11,

        IMAGE_STRETCH_LEVEL = 12,

        AUTHENTICATION = 13,

        VIRTUAL_KEY = 14,

        IMAGE_SEGMENT = 15,

        DEVICE_INFO = 16,

        FEATURE_CAPABILITY = 17,

        /// <summary>
        /// Pairs with IMAGE_SEGMENT 15, as COORDINATE_EX 19 pairs with COORDINATE 8 and
        /// DEVICE_INFO_EX 42 pairs with DEVICE_INFO 16.
        /// </summary>
        IMAGE_SEGMENT_EX = 18,

        COORDINATE_EX = 19,

        SURVEY = 20,

        KEYBOARD_UNICODE = 21,

        CHAT_MESSAGE = 22,

        DISCONNECT_REQUEST = 23,

        CLICK_AND_HOLD = 24,

        SPECIAL_KEY = 25,

        GESTURE = 26,

        DEVICE_EXTENSION = 27,

        SWITCH_DISPLAY = 28,

        DEVICE_STATUS = 29,

        ACL = 30,

        ACL_EXCEPTION = 31,

        EXECUTE_APP = 32,

        CHAT_UNICODE = 33,

        KILL_PROCESS = 34,

        UNINSTALL_APPLICATION = 35,

        LONG_VIRTUAL_KEYPRESS = 36,

        ACL_OVERRIDE = 37,

        ORIENTATION = 38,

        PING = 39,

        AUDIT_CONTENT = 40,

        PASSWORD_SCREEN = 41,

        DEVICE_INFO_EX = 42,

        SECURITY_POLICY = 43,

        SECURITY_NOTIFICATION = 44,

        WHITEBOARD = 45,

        APPLYCAPABILITY = 46,

        WHITEBOARD_CIRCLE = 47,

        WHITEBOARD_RECT = 48,

        WHITEBOARD_FREEHANDTYPE = 49,

        WHITEBOARD_IMAGE = 50,

        ALERT = 51,

        WHITEBOARD_DRAWIMAGE = 52,

        /// <summary>
        /// Values 53 to 55 are unassigned, so the numbering jumps from 52 to 56.
        /// </summary>
        TEXT_TO_SPEECH = 56,

        AUDIO = 57,

        GET_DEVICE_INFO_PROP = 58,

        SNAPSHOT = 59,

        MESSAGE_PROMPT = 60,

        SET_DEVICE_INFO_PROP = 61,

        OPEN_APP = 62,

        GET_APP_LIST = 63,

        TOOLBAR_VISIBILITY = 64,

        ACCESSSIBILITY_CONTEXT = 65,

        TUTORIAL_TEST = 66,

        IMAGE_FRAME = 67,

        SET_KEY_CODES = 68,

        KEY_CODE = 69,

        VIDEO_BEARER = 70,

        NEGOTIATE_VIDEO_CAPS = 71,

        /// <summary>
        /// Value 72 is unassigned between NEGOTIATE_VIDEO_CAPS 71 and SCROLL 73.
        /// </summary>
        SCROLL = 73,

        GET_DISPLAYS = 74,

        DISPLAY_CHANGED = 75,

        MOUSE = 76,

        CURSOR_CHANGED = 77,

        IMAGE_FRAME_ACK = 78,

        GET_KEYBOARD_LAYOUT_MAPPING = 79,

        REQUEST_FEATURE = 80,

        REVOKE_FEATURE = 81,

        RESET_STREAMING = 82,

        STREAMING_METRICS = 83, // To send periodical metrics data

        CLIPBOARD_MESSAGE = 84,

        /// <summary>
        /// KEY_CODE_EX through LONG_VIRTUAL_KEYPRESS_EX, 85 to 88, each share a base name with an
        /// earlier member: KEY_CODE 69, VIRTUAL_KEY 14, SET_KEY_CODES 68 and LONG_VIRTUAL_KEYPRESS
        /// 36.
        /// </summary>
        KEY_CODE_EX = 85,

        VIRTUAL_KEY_EX = 86,

        SET_KEY_CODES_EX = 87,

        LONG_VIRTUAL_KEYPRESS_EX = 88,

        CODEC_PARAMETERS_CHANGED = 89,

        TIME_SYNC = 90,

        SCREEN_PREVIEW_CONTROL = 91,

        OPTIMIZE_STREAMING = 92,

        DISPLAY_SETTINGS = 93,

        CURTAIN_MODE = 94,

        #region In Development
        /// <summary>
        /// Sits at 100, leaving 95 to 99 unassigned after CURTAIN_MODE.
        /// </summary>
        WEBRTC_SIGNAL = 100,
        #endregion
    }

    /// <summary>
    /// Names some message classes use for the class IDs above.
    /// </summary>
    public enum MessageClassIDs : byte
    {
        /// <summary>
        /// Each alias takes the value of the class ID named on its right, e.g. AuthenticateRequest
        /// is 13; changing that class ID moves the alias with it.
        /// </summary>
        AuthenticateRequest = RemoteControlClassID.AUTHENTICATION,
        ClickCoordinatePost = RemoteControlClassID.COORDINATE,
        ClickCoordinatePostEx = RemoteControlClassID.COORDINATE_EX,
        ChatMessage = RemoteControlClassID.CHAT_MESSAGE,
        ChatMessageUnicode = RemoteControlClassID.CHAT_UNICODE,
        ClickAndHoldPost = RemoteControlClassID.CLICK_AND_HOLD,
        AuditLogContentPost = RemoteControlClassID.AUDIT_CONTENT,
        ClientSecurityNotification = RemoteControlClassID.SECURITY_NOTIFICATION,
        AudioPost = RemoteControlClassID.AUDIO,
        CursorChangedPost = RemoteControlClassID.CURSOR_CHANGED,
        ClipboardMessagePost = RemoteControlClassID.CLIPBOARD_MESSAGE,
        CodecParametersChangedPost = RemoteControlClassID.CODEC_PARAMETERS_CHANGED,
        CurtainModeRequest = RemoteControlClassID.CURTAIN_MODE,
    }

    /// <summary>
    /// Names some message classes use for the class IDs above.
    /// </summary>
    public enum BearerMessageTypes : byte
    {
        /// <summary>
        /// The values follow the class IDs, so PauseStreaming is 2 and Ping is 39.
        /// </summary>
        PauseStreaming = RemoteControlClassID.PAUSE_STREAMING,
        RefreshRate = RemoteControlClassID.REFRESHRATE,
        PostSessionSurvey = RemoteControlClassID.SURVEY,
        Ping = RemoteControlClassID.PING,
        PasswordScreenPost = RemoteControlClassID.PASSWORD_SCREEN,
    }

    /// <summary>
    /// Names some message classes use for the class IDs above.
    /// </summary>
    public enum BearerClasses : byte
    {
        /// <summary>
        /// The values follow the class IDs, so Resume is 3 and ScreenPreviewControl is 91.
        /// </summary>
        Resume = RemoteControlClassID.RESUME_STREAMING,
        SpecialKey = RemoteControlClassID.SPECIAL_KEY,
        SecurityPolicyXml = RemoteControlClassID.SECURITY_POLICY,
        Snapshot = RemoteControlClassID.SNAPSHOT,
        SetDeviceInformationProperty = RemoteControlClassID.SET_DEVICE_INFO_PROP,
        SetToolbarVisibility = RemoteControlClassID.TOOLBAR_VISIBILITY,
        SetChromeKeyCodesRequest = RemoteControlClassID.SET_KEY_CODES,
        Scroll = RemoteControlClassID.SCROLL,
        RequestFeature = RemoteControlClassID.REQUEST_FEATURE,
        RevokeFeature = RemoteControlClassID.REVOKE_FEATURE,
        ResetStreaming = RemoteControlClassID.RESET_STREAMING,
        ScreenPreviewControl = RemoteControlClassID.SCREEN_PREVIEW_CONTROL,
    }
}

namespace VeltaLio.Tools.RemoteControl.Common
{
    using VeltaLio.Tools.RemoteControl.BearerMessages;

    /// <summary>
    /// Names some message classes use for the class IDs of RemoteControlClassID.
    /// </summary>
    public enum BearerMessageId : byte
    {
        /// <summary>
        /// Sits in the Common namespace but takes its values from BearerMessages through the using
        /// directive above, so Alert is 51 and AclRequest is 30.
        /// </summary>
        AclRequest = RemoteControlClassID.ACL,
        AclException = RemoteControlClassID.ACL_EXCEPTION,
        RequestAclOverride = RemoteControlClassID.ACL_OVERRIDE,
        ApplyCapability = RemoteControlClassID.APPLYCAPABILITY,
        Alert = RemoteControlClassID.ALERT,
    }
}
