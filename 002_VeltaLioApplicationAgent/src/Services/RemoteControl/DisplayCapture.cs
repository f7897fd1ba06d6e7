using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using VeltaLio.Application.Agent.Services.RemoteControl.Common;
using VeltaLio.Configuration.SessionInfo;
using VeltaLio.Device.Sys;
using VeltaLio.Device.Tools;
using VeltaLio.Diagnostics;
using VeltaLio.Serialization;
using VeltaLio.Tools.RemoteControl.Alerts;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using VeltaLio.Windows.Utils.Helper;
using VeltaLio.Windows.Utils.Monitor;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.DeviceExtension;
using CodecParameters = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecParameters;
using CurtainModes = VeltaLio.Tools.RemoteControl.BearerMessages.CurtainModes;

namespace VeltaLio.Application.Agent.Services.RemoteControl
{
    /// <summary>
    /// The displays of this device for the remote control tool, captured through the active
    /// interop service (InteropServiceFactory) as raw BGRA frames that the tool encodes itself,
    /// and the desktop settings the technician may change while streaming.
    /// </summary>
    public class DisplayCapture : IDisplayCapture
    {
        private readonly IInteropService interop = InteropServiceFactory.Service;

        public event EventHandler<DisplayChangedEventArgs> DisplayChanged;
        public event EventHandler<CursorTypeChangedEventArgs> CursorTypeChanged;
        public event EventHandler<DisplaySettingFeature> DisplaySettingChanged;

        public DisplayCapture()
        {
            DesktopHelper.Instance.DisplaySettingsChanged += OnDisplaySettingsChanged;
            Windows_CursorHook.Instance.CursorChanged += OnCursorChanged;
        }

        public IDisplaySettingsService DisplaySettings { get; } = new DisplaySettingsService();

        public DisplayOrientation NativeOrientation => DisplayOrientation.Landscape;

        public DisplayOrientations SupportedDisplayOrientations => DisplayOrientations.Default;

        public unsafe Size PrimaryDisplayResolution
        {
            get
            {
                var info = interop.GetPrimaryDisplayInfo();
                return info == null ? Size.Empty : new Size(info->width, info->height);
            }
        }

        public BitmapOrientation BitmapOrientation => BitmapOrientation.TopDown;

        public bool IsBitmapEncodingSupported => false;

        public bool IsBitmapScalingSupported => false;

        public bool IsWhiteboardSupported => false;

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// One device per output the interop service reports, numbered from 0.
        /// </summary>
        public unsafe Result GetDisplays(out IEnumerable<IDisplayDevice> devices)
        {
            var list = new List<IDisplayDevice>();
            devices = list;
            if (!interop.GetMultideviceInfo(1, out IntPtr items, out int count))
                return Result.Error;

            var info = (DeviceOutputDuplicationInfo*)items;
            for (int i = 0; i < count; i++)
                list.Add(new DisplayDevice(this, interop, i, info[i]));
            return Result.Ok;
        }

        public IEnumerable<DeviceExtensionEnum> GetSupportedDeviceExtensions()
        {
            return new[] { DeviceExtensionEnum.DEVINFO };
        }

        public DeviceExtension GetDeviceExtension(DeviceExtensionEnum deviceExtensionEnum)
        {
            return deviceExtensionEnum == DeviceExtensionEnum.DEVINFO ? DeviceExtensions.GetDeviceExtension(Environment.GetEnvironment()) : null;
        }

        public KillProcessResponseCode KillProcess(int processId, string processName, out string error)
        {
            error = null;
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    // The name guards against a process id that was reused meanwhile.
                    if (!string.IsNullOrEmpty(processName) && !string.Equals(process.ProcessName, Path.GetFileNameWithoutExtension(processName), StringComparison.OrdinalIgnoreCase))
                    {
                        error = $"Process {processId} is not {processName}";
                        return KillProcessResponseCode.Failed;
                    }
                    process.Kill();
                    return KillProcessResponseCode.Success;
                }
            }
            catch (Win32Exception ex)
            {
                error = ex.Message;
                return KillProcessResponseCode.PermissionDenied;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return KillProcessResponseCode.Failed;
            }
        }

        /// <summary>
        /// The application list is not offered as a device extension, so there is nothing the
        /// technician could pick to remove.
        /// </summary>
        public UninstallationResponseCode RemovePackage(string packageFullName, out string error)
        {
            error = "Removing applications is not supported";
            return UninstallationResponseCode.Failed;
        }

        /// <summary>
        /// The arguments may carry a shortcut definition ("data=&lt;shortcut&gt;...;args=...");
        /// its path "BROWSER" opens the https link in its args with the default browser.
        /// </summary>
        public ExecuteAppResponse LaunchShortcuts(string name, string path, string arguments)
        {
            var shortcut = ShortcutHelper.Parse(arguments);
            var file = string.IsNullOrWhiteSpace(shortcut?.path) ? path : shortcut.path;
            var args = shortcut != null ? shortcut.args : arguments;
            try
            {
                if (file == "BROWSER")
                    Process.Start(args)?.Dispose();
                else
                    Process.Start(file, args ?? string.Empty)?.Dispose();
                return ExecuteAppResponse.Success;
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 2 || ex.NativeErrorCode == 3)
            {
                Logger.LogError(nameof(DisplayCapture), nameof(LaunchShortcuts), $"{name}: {ex.Message}");
                return ExecuteAppResponse.NotFound;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(DisplayCapture), nameof(LaunchShortcuts), $"{name}: {ex}");
                return ExecuteAppResponse.Failed;
            }
        }

        /// <summary>
        /// The device stays awake while a display is streamed.
        /// </summary>
        public void OnStreamingStateChanged(StreamingState state, int displayId)
        {
            if (state == StreamingState.Streaming)
                interop.StartPreventSleep();
            else
                interop.StopPreventSleep();
        }

        public bool GetIsDisplayCaptureSecurityEnabled() => false;

        public bool ShouldShowScreenRecordingSteps() => false;

        public void RequestDisplayCaptureSecurityPermissions()
        {
        }

        public void DisplayDeviceActivated(IDisplayDevice activeDevice)
        {
            Logger.LogInformation(nameof(DisplayCapture), nameof(DisplayDeviceActivated), $"Display {activeDevice?.Id}");
        }

        public void DisplayDeviceDeactivated(IDisplayDevice activeDevice)
        {
            Logger.LogInformation(nameof(DisplayCapture), nameof(DisplayDeviceDeactivated), $"Display {activeDevice?.Id}");
        }

        /// <summary>
        /// A locked device shows the logon desktop.
        /// </summary>
        public bool IsScreenLocked()
        {
            return string.Equals(DesktopHelper.Instance.GetDesktopName(), "Winlogon", StringComparison.OrdinalIgnoreCase);
        }

        #region ICodecSupport

        /// <summary>
        /// Frames are handed over raw, so capture adds no encodings of its own.
        /// </summary>
        public Result GetSupportedEncodings(IDisplayDevice activeDisplay, out IEnumerable<ImageEncoding> encodings)
        {
            encodings = Enumerable.Empty<ImageEncoding>();
            return Result.Ok;
        }

        public Result GetSupportedEncodingsParameters(IDisplayDevice activeDisplay, out List<CodecParameters> supportedEncodingsParameters)
        {
            supportedEncodingsParameters = new List<CodecParameters>();
            return Result.Ok;
        }

        public Result OverrideDefaultEncodingsParameters(IDisplayDevice activeDisplay, List<CodecParameters> newEncodingsParameters)
        {
            return Result.Ok;
        }

        public Result UpdateBitrate(int bitrate)
        {
            return interop.SetCurrentBitrate(bitrate) == 0 ? Result.Ok : Result.Error;
        }

        #endregion

        #region IDeviceSettings

        public bool IsSystemAnimationEnabled => DeviceSettings.GetWindowAnimationsState();

        public bool IsWindowContentEnabled => DeviceSettings.GetShowWindowContentsWhileDraggingState();

        public bool IsWallpaperEnabled => !string.IsNullOrEmpty(WallPaperPath);

        public string WallPaperPath => DeviceSettings.GetDesktopWallpaper();

        public bool SetWindowAnimations(bool enable)
        {
            return Changed(DisplaySettingsFeatureName.SystemAnimation, enable, DeviceSettings.SetWindowAnimations(enable));
        }

        public bool SetDesktopWallpaper(string wallpaperPath)
        {
            return Changed(DisplaySettingsFeatureName.Wallpaper, !string.IsNullOrEmpty(wallpaperPath), DeviceSettings.SetDesktopWallpaper(wallpaperPath));
        }

        public bool SetShowWindowContentsWhileDragging(bool showContents)
        {
            return Changed(DisplaySettingsFeatureName.WindowContent, showContents, DeviceSettings.SetShowWindowContentsWhileDragging(showContents));
        }

        /// <summary>
        /// Saves the desktop settings (where -restoreDesktopSettings also finds them after a
        /// crash), then turns off animations, window contents while dragging and, if asked, the
        /// wallpaper.
        /// </summary>
        public void OptimizeDesktopForStreaming(bool removeWallpaper)
        {
            SaveDesktopSettings();
            SetWindowAnimations(false);
            SetShowWindowContentsWhileDragging(false);
            if (removeWallpaper)
                SetDesktopWallpaper(string.Empty);
        }

        /// <summary>
        /// Puts back the settings (and resolution) saved before streaming and forgets them.
        /// </summary>
        public void RestoreDesktopSettings()
        {
            try
            {
                var saved = SessionInfoDataContainer.Local.GetDisplaySettings<DisplaySettings>();
                if (saved == null)
                    return;

                SetWindowAnimations(saved.IsAnimationEnabled);
                SetShowWindowContentsWhileDragging(saved.IsWindowContentEnabled);
                SetDesktopWallpaper(saved.IsWallpaperEnabled ? saved.WallpaperPath : string.Empty);
                var resolution = Json.Deserialize<DisplayResolution>(saved.DisplayResolution);
                var current = DisplaySettings.GetCurrentDisplayResolution(null);
                if (resolution.Width > 0 && (resolution.Width != current.Width || resolution.Height != current.Height))
                    DisplaySettings.SetDisplayResolution(resolution, null);
                SessionInfoDataContainer.Local.SetDisplaySettings<DisplaySettings>(null);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(DisplayCapture), nameof(RestoreDesktopSettings), ex);
            }
        }

        /// <summary>
        /// Keeps the settings already saved, so a second call during a stream does not save the
        /// changed ones.
        /// </summary>
        internal void SaveDesktopSettings()
        {
            try
            {
                if (SessionInfoDataContainer.Local.GetDisplaySettings<DisplaySettings>() != null)
                    return;

                SessionInfoDataContainer.Local.SetDisplaySettings(new DisplaySettings
                {
                    IsAnimationEnabled = IsSystemAnimationEnabled,
                    IsWindowContentEnabled = IsWindowContentEnabled,
                    IsWallpaperEnabled = IsWallpaperEnabled,
                    WallpaperPath = WallPaperPath,
                    DisplayResolution = Json.Serialize(DisplaySettings.GetCurrentDisplayResolution(null))
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(DisplayCapture), nameof(SaveDesktopSettings), ex);
            }
        }

        private bool Changed(string feature, bool value, bool result)
        {
            DisplaySettingChanged?.Invoke(this, new DisplaySettingFeature { FeatureName = feature, FeatureValue = (byte)(value ? 1 : 0) });
            return result;
        }

        #endregion

        private void OnCursorChanged(object sender, (CursorType CursorType, int X, int Y) cursor)
        {
            CursorTypeChanged?.Invoke(this, new CursorTypeChangedEventArgs(cursor.CursorType, new Point(cursor.X, cursor.Y)));
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            DisplayChanged?.Invoke(this, new DisplayChangedEventArgs(DisplayChangedReason.Reset, null));
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            DesktopHelper.Instance.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            Windows_CursorHook.Instance.CursorChanged -= OnCursorChanged;
            interop.StopPreventSleep();
        }
    }

    /// <summary>
    /// One output of the interop service. Frames come raw (BGRA, top-down) in the size of the
    /// output; capture is always whole-frame.
    /// </summary>
    internal class DisplayDevice : IDisplayDevice
    {
        private readonly DisplayCapture owner;
        private readonly IInteropService interop;
        private bool streaming;
        private bool active;
        private Exception lastError;

        public event EventHandler ResolutionChanged;
        public event EventHandler ContextSwitch;
        public event EventHandler<CurtainModeSettings> CurtainOverlayEntered;
        public event EventHandler<CurtainModeDisabledReason> CurtainOverlayExited;
        public event FrameChangedEventHandler FrameChanged;

        internal unsafe DisplayDevice(DisplayCapture owner, IInteropService interop, int id, DeviceOutputDuplicationInfo info)
        {
            this.owner = owner;
            this.interop = interop;
            Id = id;
            AdapterId = info.AdapterId;
            OutputId = info.OutputId;
            // The name is 32 inline ASCII bytes, ended by a zero when shorter.
            Name = System.Text.Encoding.ASCII.GetString(&info.__DeviceName0, 32).Split('\0')[0];
            Bounds = Rectangle.FromLTRB(info.DesktopCoordinates.Left, info.DesktopCoordinates.Top, info.DesktopCoordinates.Right, info.DesktopCoordinates.Bottom);
            Resolution = new Size(info.width, info.height);
            IsPrimary = info.IsPrimary != 0;
        }

        public int Id { get; }
        public int AdapterId { get; }
        public int OutputId { get; }
        public string Name { get; }
        public Rectangle Bounds { get; }
        public Size Resolution { get; }
        public bool IsPrimary { get; set; }
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
        public DisplayDeviceState State { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool IsFrameChangedSupported => false;
        public bool HasH264Hardware => interop.QueryH264HardEncodingSupport((uint)AdapterId, (uint)OutputId);
        public bool HasH264Software => interop.QueryH264SoftEncodingSupport((uint)AdapterId, (uint)OutputId);
        public int DisplaySettingsIndex => Id;

        public Result Initialize(BitmapEncoderOptions encoderOptions)
        {
            int hr = interop.InitWithParams(new InitParams
            {
                AdapterId = (uint)AdapterId,
                OutputId = (uint)OutputId,
                FrameRate = (uint)encoderOptions.FrameRate,
                BitRateBps = (uint)encoderOptions.Bitrate,
                EncodingProfile = EncoderProfile.Video,
                BitrateType = BitrateType.CBR,
                EnforcedEncoderType = encoderOptions.UseHardwareEncoding ? EncoderType.H264_Hardware : EncoderType.H264_Software,
                Scale = encoderOptions.ScaleFactor > 0 ? encoderOptions.ScaleFactor : 1,
                UseGrayscale = encoderOptions.UseGrayscale
            });
            State = hr == 0 ? DisplayDeviceState.Initialized : DisplayDeviceState.Faulted;
            return hr == 0 ? Result.Ok : Result.Error;
        }

        public bool InitializeNative(BitmapEncoderOptions encoderOptions)
        {
            return Initialize(encoderOptions) == Result.Ok;
        }

        /// <summary>
        /// The whole output, whether or not it changed.
        /// </summary>
        public Result GetFrame(BitmapEncoderOptions encoderOptions, Frame frame, out Segment frameSegment)
        {
            frameSegment = null;
            int hr = Capture(frame);
            if (hr != 0 && hr != -1)
                return Result.Error;

            frameSegment = new Segment { Bounds = new Rectangle(Point.Empty, Resolution) };
            return Result.Ok;
        }

        /// <summary>
        /// The whole output as one segment when it changed; no segments and Timeout when it did
        /// not.
        /// </summary>
        public Result GetFrameChange(BitmapEncoderOptions encoderOptions, Frame frame, out IEnumerable<Segment> dirtySegments)
        {
            dirtySegments = Enumerable.Empty<Segment>();
            int hr = Capture(frame);
            if (hr == -1)
                return Result.Timeout;
            if (hr != 0)
                return Result.Error;

            dirtySegments = new[] { new Segment { Bounds = new Rectangle(Point.Empty, Resolution) } };
            return Result.Ok;
        }

        /// <summary>
        /// 0 for a new frame, -1 for an unchanged one, -2 when access to the output was lost (the
        /// device then needs initializing again).
        /// </summary>
        private int Capture(Frame frame)
        {
            try
            {
                frame.SetBuffer(Id, PixelFormat.Bgra8, Resolution);
                frame.BitmapOrientation = BitmapOrientation.TopDown;
                if (!frame.GetAddressOfBuffer(out IntPtr buffer))
                    return -2;

                int hr = interop.DuplicateOutput(buffer, frame.BufferSize);
                if (hr == -2)
                    State = DisplayDeviceState.Reinitialize;
                return hr;
            }
            catch (Exception ex)
            {
                lastError = ex;
                State = DisplayDeviceState.Faulted;
                return -2;
            }
        }

        public List<ScreenPreview> GetScreenPreviews(int thumbnailWidth, long quality)
        {
            return interop.GetScreenPreviews(thumbnailWidth, quality);
        }

        public Result Uninitialize()
        {
            interop.Uninitialize();
            State = DisplayDeviceState.None;
            return Result.Ok;
        }

        public Result StartStream()
        {
            streaming = true;
            return Result.Ok;
        }

        public Result StopStream()
        {
            streaming = false;
            return Result.Ok;
        }

        public bool IsStreaming() => streaming;

        public Result SetAsActive()
        {
            active = true;
            return Result.Ok;
        }

        public Result SetAsInactive()
        {
            active = false;
            return Result.Ok;
        }

        public bool IsActive() => active;

        /// <summary>
        /// Capture cannot tell without capturing, so a change is always possible.
        /// </summary>
        public bool HasChanges() => true;

        /// <summary>
        /// Saves the desktop settings so they can be put back when streaming ends.
        /// </summary>
        public bool SetupDesktopForStreaming()
        {
            owner.SaveDesktopSettings();
            return true;
        }

        /// <summary>
        /// A pause keeps the settings; any other end of streaming restores them.
        /// </summary>
        public void RestoreDesktopAfterStreaming(StreamingState streamingState)
        {
            if (streamingState != StreamingState.Paused)
                owner.RestoreDesktopSettings();
        }

        /// <summary>
        /// This agent has no privacy curtain.
        /// </summary>
        public bool SetCurtainMode(CurtainModes curtainMode, string overlayText) => false;

        public Exception GetLastError() => lastError;

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            if (State == DisplayDeviceState.Initialized)
                Uninitialize();
        }
    }

    /// <summary>
    /// Resolution of a display through the display settings API.
    /// </summary>
    internal class DisplaySettingsService : IDisplaySettingsService
    {
        public bool IsDisplayChanged { get; set; }

        public event EventHandler DisplaySettingsChanged;

        public DisplayResolution GetCurrentDisplayResolution(string deviceName, int displayId = 0)
        {
            return DeviceSettings.CreateDisplayResolutionObject(0, DeviceSettings.GetDeviceMode(deviceName));
        }

        public bool SetDisplayResolution(DisplayResolution settings, string deviceName, int displayId = 0)
        {
            bool changed = DeviceSettings.SetDisplayResolution(settings, deviceName, displayId);
            if (changed)
            {
                IsDisplayChanged = true;
                DisplaySettingsChanged?.Invoke(this, EventArgs.Empty);
            }
            return changed;
        }

        public List<DisplayResolution> GetDisplayResolutions(string deviceName, int displayId = 0)
        {
            var modes = new List<DisplayResolution>();
            var mode = new Windows.Utils.Interop.DEVMODE();
            mode.Initialize();
            for (ushort i = 0; Windows.Utils.Interop.DisplayApis.EnumDisplaySettings(deviceName, i, ref mode); i++)
                modes.Add(DeviceSettings.CreateDisplayResolutionObject(i, mode));
            return modes;
        }
    }
}
