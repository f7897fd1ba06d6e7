using VeltaLio.Configuration;
using VeltaLio.Device.Tools.Encoders;
using VeltaLio.Device.Sys.Streaming;
using VeltaLio.Tools.RemoteControl.Alerts;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VeltaLio.Device.Tools
{
    #region Enums
    /// <summary>
    /// Everything below Ok is a failure; callers can test result &lt; Result.Ok.
    /// </summary>
    public enum Result
    {
        Fatal = -3,
        Error = -2,
        Timeout = -1,
        Ok = 0,
        // Name callers use for Ok.
        Success = Ok,
    }

    /// <summary>
    /// Order of the colour channels in a captured bitmap buffer.
    /// </summary>
    public enum PixelFormat
    {
        /// <summary>
        /// Blue Green Red and Alpha channel of each pixel (RGBQUAD)
        /// </summary>
        Bgra8 = 1,

        /// <summary>
        /// Red Green Blue and Alpha channel of each pixel
        /// </summary>
        Rgba8 = 2,
    }

    public enum ImageEncoding
    {
        Jpeg = 0,
        Png = 1,
        WebP = 2,
        Gif = 3,
        Vp8 = 4,
        H264 = 5,
    }

    /// <summary>
    /// BottomUp means the first row in the buffer is the bottom row of the screen, as in Windows
    /// DIBs.
    /// </summary>
    public enum BitmapOrientation
    {
        BottomUp,
        TopDown,
    }

    public enum KeyEventType
    {
        Down = 1,
        Up = 2,
        Press = 3,
    }

    /// <summary>
    /// Bit flags that can be combined in one event; Drag is Move together with LeftDown.
    /// </summary>
    [Flags]
    public enum MouseOptions
    {
        None        = 0,
        Move        = (1 << 0),
        LeftDown    = (1 << 1),
        LeftUp      = (1 << 2),
        RightDown   = (1 << 3),
        RightUp     = (1 << 4),
        MiddleDown  = (1 << 5),
        MiddleUp    = (1 << 6),
        Wheel       = (1 << 7),
        /// <summary>
        /// HWheel is the horizontal wheel; the scroll amount comes in the data argument of
        /// IMouseInput.Event.
        /// </summary>
        HWheel      = (1 << 8),
        Drag        = (Move | LeftDown),
    }

    public enum StreamingState
    {
        Faulted = -1,
        Idle = 0,
        Streaming = 1,
        Paused = 2,
        // Names the agent's controller uses.
        Stopped = Idle,
        InProgress = Streaming,
    };

    /// <summary>
    /// Flags, so a value with both bits set, Cbr | Vbr = 3, can advertise support for both modes.
    /// </summary>
    [Flags]
    public enum BitrateType
    {
        None = 0,
        Cbr = 1,
        Vbr = 2,
    }

    /// <summary>
    /// Numeric values are fixed identifiers; new platforms must not reuse or renumber existing
    /// values, including the reserved ones.
    /// </summary>
    public enum DeviceOS
    {
        None = 0,
        AutoDetect = 1,
        WindowsMobile = 2,
        BlackBerry = 3,
        Symbian = 4,
        Windows = 5,
        Android = 6,
        Mac = 7,
        iOS = 8,
        WindowsPhone = 9,
        Linux = 10,
        Bada = 11,
        QT = 12,
        WebOS = 13,
        Reserved1 = 14,
        Reserved2 = 15,
        Reserved3 = 16,
    }

    /// <summary>
    /// Failure states are negative, so state &lt; None means the device is not usable until it is
    /// set up again.
    /// </summary>
    public enum DisplayDeviceState
    {
        None = 0,
        Initialized = 1,
        Reinitialize = -1,
        Faulted = -2,
    }

    /// <summary>
    /// Left, Right and Vertical are combinable bits; Auto is all three (7), and Manual (8) is a
    /// separate bit outside Auto.
    /// </summary>
    [Flags]
    public enum DisplayOrientations
    {
        Default = 0,
        Left = 1,
        Right = 2,
        Vertical = 4,
        Auto = (Left | Right | Vertical),
        Manual = 8,
    }

    /// <summary>
    /// Values start at 10 and are fixed identifiers for elevation requests, so they must not be
    /// renumbered.
    /// </summary>
    public enum ElevateRequestType
    {
        None = 0,
        RequestControl = 10,
        RevokeControl = 11,
        RecordRequest = 12,
        SnapshotRequest = 13,
        ClipboardRequest = 14,
    }

    public enum EncoderProfile
    {
        Baseline = 0,
        Main = 1,
        High = 2,
    }

    /// <summary>
    /// RemoteViewAndControl (3) equals the numeric OR of view-only (1) and control-only (2), though
    /// the enum is not marked Flags.
    /// </summary>
    public enum RemoteControlMode
    {
        None = 0,
        RemoteViewOnly = 1,
        RemoteControlOnly = 2,
        RemoteViewAndControl = 3,
        // Name the tool uses for a session whose policy enables neither view nor control.
        Normal = None,
    }

    public enum RemoteControlState
    {
        None = 0,
        View = 1,
        Control = 2,
        // Name the tool uses for View.
        Watch = View,
    }
    #endregion

    /// <summary>
    /// Raised when a frame has changed.
    /// </summary>
    public delegate void FrameChangedEventHandler(IDisplayDevice sender, Frame frame, IEnumerable<Segment> dirtySegments);

    /// <summary>
    /// Contract to interact with a display device.
    /// </summary>
    /// <remarks>This is a client (web browser) perspective.</remarks>
    public interface IDisplayDevice: IDisplayDeviceInfo, IDisposable
    {
        /// <summary>
        /// Gets a value if the instance has been disposed or not.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Initializes the current instance by resetting any internal state. If the instance
        /// is already intialized, the instance is dropped (disposed) and the call become no-opt.
        /// </summary>
        Result Initialize(BitmapEncoderOptions encoderOptions);

        /// <summary>
        /// Initializes the native part of the current instance.
        /// </summary>
        bool InitializeNative(BitmapEncoderOptions encoderOptions);

        /// <summary>
        /// Capture the current display.
        /// </summary>
        Result GetFrame(BitmapEncoderOptions encoderOptions, Frame frame, out Segment frameSegment);

        /// <summary>
        /// Capture the dirty regions since last capture or any region that has changed between two frames.
        /// </summary>
        /// <param name="encoderOptions">frame encoder options</param>
        /// <param name="frame"></param>
        /// <param name="dirtySegments">segments</param>
        Result GetFrameChange(BitmapEncoderOptions encoderOptions, Frame frame, out IEnumerable<Segment> dirtySegments);

        /// <summary>
        /// Gets an ordered list of <see cref="ScreenPreview"/> objects.
        /// </summary>
        List<ScreenPreview> GetScreenPreviews(int thumbnailWidth, long quality);

        /// <summary>
        /// Uninitializes the current instance.
        /// </summary>
        Result Uninitialize();

        /// <summary>
        /// Raised by the device when the resolution gets changed.
        /// </summary>
        event EventHandler ResolutionChanged;

        /// <summary>
        /// Raised by the device when the screen's orientation (rotation) is changed.
        /// </summary>
        event EventHandler ContextSwitch;

        /// <summary>
        /// Raised on curtain mode is enabled/disabled.
        /// Responsibility: Bearer; HostCommon
        /// </summary>
        event EventHandler<VeltaLio.Configuration.SessionInfo.CurtainModeSettings> CurtainOverlayEntered;

        /// <summary>
        /// Responsibility: Bearer; HostCommon
        /// </summary>
        event EventHandler<CurtainModeDisabledReason> CurtainOverlayExited;

        /// <summary>
        /// Gets a value if the current device supports <see cref="FrameChanged"/>.
        /// </summary>
        bool IsFrameChangedSupported { get; }

        /// <summary>
        /// Gets a value if the hardware encoder is available or not.
        /// </summary>
        bool HasH264Hardware { get; }

        /// <summary>
        /// Gets a value if the software H.264 encoder is available or not.
        /// </summary>
        bool HasH264Software { get; }

        /// <summary>
        /// Gets the <see cref="DisplaySetting.settingsIndex"/> to identify the current <see cref="DisplaySetting"/>.
        /// </summary>
        int DisplaySettingsIndex { get; }

        /// <summary>
        /// Raised when a frame has changed. 
        /// </summary>
        event FrameChangedEventHandler FrameChanged;

        /// <summary>
        /// Notify the device it should start to transmit contents.
        /// </summary>
        Result StartStream();

        /// <summary>
        /// Notify the device it should stop to transmit contents.
        /// </summary>
        Result StopStream();

        /// <summary>
        /// Gets a value indicating whether the device is already streaming.
        /// </summary>
        bool IsStreaming();

        /// <summary>
        /// Activates the device.
        /// </summary>
        Result SetAsActive();

        /// <summary>
        /// Deactivates the device.
        /// </summary>
        Result SetAsInactive();

        /// <summary>
        /// Gets a value if the current display is the active one.
        /// </summary>
        bool IsActive();

        /// <summary>
        /// Get a value if the device has changes.
        /// </summary>
        bool HasChanges();

        /// <summary>
        /// Setup the device's environment before initializing the stream.
        /// This can include things like; request proper security role or permissions,
        /// turn on security role or permissons, etc.
        /// </summary>
        bool SetupDesktopForStreaming();

        /// <summary>
        /// Restore the device's environment when no longer needed,
        /// this can happen when the when; a streaming session has ended,
        /// an <see cref="IDisplayCapture"/> has been disposed, etc.
        /// This can include things like; release proper security role or permissions,
        /// turn off security role or permissons, etc.
        /// </summary>
        void RestoreDesktopAfterStreaming(StreamingState streamingState);

        /// <summary>
        /// Enable or disable the curtain overlay on the display.
        /// Responsibility: Bearer; HostCommon
        /// </summary>
        /// <param name="curtainMode">desktop curtain overlay</param>
        /// <param name="overlayText">Overlay text set by remote-user</param>
        /// <returns>Success/Failure</returns>
        bool SetCurtainMode(CurtainModes curtainMode, string overlayText);

        /// <summary>
        /// Responsibility: Bearer; HostCommon
        /// </summary>
        Exception GetLastError();
    }

    /// <summary>
    /// Provides display information.
    /// </summary>
    public interface IDisplayDeviceInfo
    {
        /// <summary>
        /// Gets the device ID. ID from device and not the actual monitor id.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the GPU adapter id.
        /// </summary>
        int AdapterId { get; }

        /// <summary>
        /// Gets the output display id.
        /// </summary>
        int OutputId { get; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the display bounds.
        /// </summary>
        Rectangle Bounds { get; }

        /// <summary>
        /// Gets the display resolution.
        /// </summary>
        Size Resolution { get; }

        /// <summary>
        /// True if the screen is the primary display. False, otherwise.
        /// </summary>
        bool IsPrimary { get; set; }

        /// <summary>
        /// Gets a map of properties.
        /// </summary>
        IDictionary<string, string> Properties { get; }

        /// <summary>
        /// Gets the state of the device.
        /// </summary>
        DisplayDeviceState State { get; }
    }
}
