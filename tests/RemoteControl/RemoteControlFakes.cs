using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Configuration.SessionInfo;
using VeltaLio.Device.Sys;
using VeltaLio.Device.Tools;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Tools.RemoteControl.Alerts;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using CurtainModes = VeltaLio.Tools.RemoteControl.BearerMessages.CurtainModes;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.DeviceExtension;
using CodecParameters = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecParameters;

namespace VeltaLio.Tests.RemoteControl
{
    /// <summary>
    /// A display of solid BGRA frames in one colour; a frame counts as changed after Paint.
    /// </summary>
    internal class FakeDisplay : IDisplayDevice
    {
        private volatile bool changed = true;
        private bool active;
        public Color Colour = Color.Red;

        public FakeDisplay(int id, Rectangle bounds) { Id = id; Bounds = bounds; }

        public void Paint(Color colour) { Colour = colour; changed = true; }

        public int Id { get; }
        public Rectangle Bounds { get; }
        public Size Resolution => Bounds.Size;
        public int AdapterId => 0;
        public int OutputId => Id;
        public string Name => "display" + Id;
        public bool IsPrimary { get; set; }
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
        public DisplayDeviceState State { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool IsFrameChangedSupported => false;
        public bool HasH264Hardware => false;
        public bool HasH264Software => false;
        public int DisplaySettingsIndex => Id;
        public event EventHandler ResolutionChanged;
        public event EventHandler ContextSwitch;
        public event EventHandler<CurtainModeSettings> CurtainOverlayEntered;
        public event EventHandler<CurtainModeDisabledReason> CurtainOverlayExited;
        public event FrameChangedEventHandler FrameChanged;

        public Result Initialize(BitmapEncoderOptions encoderOptions) { State = DisplayDeviceState.Initialized; return Result.Ok; }
        public bool InitializeNative(BitmapEncoderOptions encoderOptions) => true;

        public Result GetFrame(BitmapEncoderOptions encoderOptions, Frame frame, out Segment frameSegment)
        {
            Fill(frame);
            frameSegment = new Segment { Bounds = new Rectangle(Point.Empty, Resolution) };
            return Result.Ok;
        }

        public Result GetFrameChange(BitmapEncoderOptions encoderOptions, Frame frame, out IEnumerable<Segment> dirtySegments)
        {
            dirtySegments = Enumerable.Empty<Segment>();
            if (!changed)
                return Result.Timeout;
            var result = GetFrame(encoderOptions, frame, out var segment);
            dirtySegments = new[] { segment };
            return result;
        }

        private void Fill(Frame frame)
        {
            changed = false;
            var pixels = new byte[Resolution.Width * Resolution.Height * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = Colour.B;
                pixels[i + 1] = Colour.G;
                pixels[i + 2] = Colour.R;
                pixels[i + 3] = 255;
            }
            frame.SetBuffer(Id, VeltaLio.Device.Tools.PixelFormat.Bgra8, Resolution, pixels);
            frame.BitmapOrientation = BitmapOrientation.TopDown;
        }

        public List<ScreenPreview> GetScreenPreviews(int thumbnailWidth, long quality) => new List<ScreenPreview>();
        public Result Uninitialize() => Result.Ok;
        public Result StartStream() => Result.Ok;
        public Result StopStream() => Result.Ok;
        public bool IsStreaming() => false;
        public Result SetAsActive() { active = true; return Result.Ok; }
        public Result SetAsInactive() { active = false; return Result.Ok; }
        public bool IsActive() => active;
        public bool HasChanges() => changed;
        public bool SetupDesktopForStreaming() => true;
        public void RestoreDesktopAfterStreaming(StreamingState streamingState) { }
        public bool SetCurtainMode(CurtainModes curtainMode, string overlayText) => false;
        public Exception GetLastError() => null;
        public void Dispose() => IsDisposed = true;
    }

    internal class FakeDisplayCapture : IDisplayCapture
    {
        public readonly List<FakeDisplay> Displays = new List<FakeDisplay>();

        public Result GetDisplays(out IEnumerable<IDisplayDevice> devices) { devices = Displays.ToList(); return Result.Ok; }
        public event EventHandler<DisplayChangedEventArgs> DisplayChanged;
        public event EventHandler<CursorTypeChangedEventArgs> CursorTypeChanged;
        public event EventHandler<DisplaySettingFeature> DisplaySettingChanged;
        public IDisplaySettingsService DisplaySettings => null;
        public DisplayOrientation NativeOrientation => DisplayOrientation.Landscape;
        public DisplayOrientations SupportedDisplayOrientations => DisplayOrientations.Default;
        public Size PrimaryDisplayResolution => Displays[0].Resolution;
        public BitmapOrientation BitmapOrientation => BitmapOrientation.TopDown;
        public bool IsBitmapEncodingSupported => false;
        public bool IsBitmapScalingSupported => false;
        public bool IsDisposed => false;
        public bool IsWhiteboardSupported => false;
        public DeviceExtension GetDeviceExtension(DeviceExtensionEnum deviceExtensionEnum) => null;
        public KillProcessResponseCode KillProcess(int processId, string processName, out string error) { error = null; return default; }
        public UninstallationResponseCode RemovePackage(string packageFullName, out string error) { error = "not " + packageFullName; return UninstallationResponseCode.Failed; }
        public readonly List<string> Launched = new List<string>();
        public ExecuteAppResponse LaunchShortcuts(string name, string path, string arguments) { Launched.Add(path); return ExecuteAppResponse.Success; }
        public void OnStreamingStateChanged(StreamingState state, int displayId) { }
        public IEnumerable<DeviceExtensionEnum> GetSupportedDeviceExtensions() => null;
        public bool GetIsDisplayCaptureSecurityEnabled() => false;
        public bool ShouldShowScreenRecordingSteps() => false;
        public void RequestDisplayCaptureSecurityPermissions() { }
        public void DisplayDeviceActivated(IDisplayDevice activeDevice) { }
        public void DisplayDeviceDeactivated(IDisplayDevice activeDevice) { }
        public bool IsScreenLocked() => false;
        public Result GetSupportedEncodings(IDisplayDevice activeDisplay, out IEnumerable<ImageEncoding> encodings) { encodings = new ImageEncoding[0]; return Result.Ok; }
        public Result GetSupportedEncodingsParameters(IDisplayDevice activeDisplay, out List<CodecParameters> parameters) { parameters = new List<CodecParameters>(); return Result.Ok; }
        public Result OverrideDefaultEncodingsParameters(IDisplayDevice activeDisplay, List<CodecParameters> parameters) => Result.Ok;
        public Result UpdateBitrate(int bitrate) => Result.Ok;
        public bool IsSystemAnimationEnabled => false;
        public bool IsWindowContentEnabled => false;
        public bool IsWallpaperEnabled => false;
        public string WallPaperPath => null;
        public bool? Animations;
        public bool Optimized;
        public bool SetWindowAnimations(bool enable) { Animations = enable; return true; }
        public bool SetDesktopWallpaper(string wallpaperPath) => true;
        public bool SetShowWindowContentsWhileDragging(bool showContents) => true;
        public void OptimizeDesktopForStreaming(bool removeWallpaper) => Optimized = true;
        public void RestoreDesktopSettings() { }
        public void Dispose() { }
    }

    /// <summary>
    /// Keeps the mouse events, keys, taps, key-code mapping and clipboard text the tool injects.
    /// </summary>
    internal class FakeInput : IInput, IMouseInput, IClipboard, IKeyboardInput, ITouchInput
    {
        public readonly BlockingCollection<(int x, int y, MouseOptions options, int data)> MouseEvents = new BlockingCollection<(int, int, MouseOptions, int)>();
        public readonly BlockingCollection<ClipboardDataObject> Pasted = new BlockingCollection<ClipboardDataObject>();
        public readonly BlockingCollection<KeyEvent> Keys = new BlockingCollection<KeyEvent>();
        public readonly BlockingCollection<Point> Taps = new BlockingCollection<Point>();
        public KeyCodeMapping KeyCodes;

        public IMouseInput Mouse => this;
        public ITouchInput Touch => this;
        public IKeyboardInput Keyboard => this;
        public IClipboard Clipboard => this;
        public bool GetIsInputEventSecurityEnabled() => true;
        public bool IsDisposed => false;
        public bool Supported => true;
        public Result Event(int x, int y, MouseOptions mouse, int data, uint timeOffset) { MouseEvents.Add((x, y, mouse, data)); return Result.Ok; }
        Result IKeyboardInput.Keys(int deviceId, IEnumerable<KeyEvent> keys) { foreach (var key in keys) Keys.Add(key); return Result.Ok; }
        public Result Text(string unicode) => Result.Ok;
        public Result SetKeyCodes(KeyCodeMapping keyCodeMap) { KeyCodes = keyCodeMap; return Result.Ok; }
        public Result GetKeyboardLayoutMapping(string layoutCode, out string layoutMapping) { layoutMapping = "{\"65\":\"a\"}"; return Result.Ok; }
        public Result ResetKeyboard() => Result.Ok;
        public Result Tap(int x, int y, int radius) { Taps.Add(new Point(x, y)); return Result.Ok; }
        public Result Hold(int x, int y, int radius) => Result.Error;
        public Result Swipe(int x1, int y1, int x2, int y2, int radius, ushort acceleration) => Result.Error;
        event Action<ClipboardDataObject> IClipboard.Event { add { } remove { } }
        public bool RegisterClipboardCopyEvents() => true;
        public Result SetText(ClipboardDataObject clipboardData) { Pasted.Add(clipboardData); return Result.Ok; }
        public IEnumerable<ClipboardFormat> GetSupportedClipboardFormat() => new[] { ClipboardFormat.Text, ClipboardFormat.Html };
        public void Dispose() { }
    }
}
