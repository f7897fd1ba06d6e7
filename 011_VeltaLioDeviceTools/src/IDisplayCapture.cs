using VeltaLio.Device.Tools.Encoders;
using VeltaLio.Device.Sys;
using VeltaLio.Device.Sys.Streaming;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecInfo;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.DeviceExtension;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Represents the face/UI of the 'display capture tool', which is basically a 
    /// combination of the display the image processing, the input (mouse, touch, keyboard) 
    /// and the clipboard.
    /// With those tools the implementation provides the Remote Control tool enough 
    /// material to form pixels that represents the device's screen, and enables 
    /// to support all Remote Control input features.
    /// </summary>
    public interface IDisplayCapture : ICodecSupport, IDeviceSettings, IDisposable
    {
        /// <summary>
        /// List all displays that can be captured.
        /// </summary>
        Result GetDisplays(out IEnumerable<IDisplayDevice> devices);

        /// <summary>
        /// Occurs when display changed event is triggered.
        /// </summary>
        event EventHandler<DisplayChangedEventArgs> DisplayChanged;

        /// <summary>
        /// Occurs when cursor type changed event is triggered.
        /// </summary>
        event EventHandler<CursorTypeChangedEventArgs> CursorTypeChanged;

        /// <summary>
        /// Occurs when display setting has changed.
        /// </summary>
        event EventHandler<DisplaySettingFeature> DisplaySettingChanged;

        /// <summary>
        /// Exposes the interface where the Remote Control tool can apply Resolution/Rotation related settings.
        /// </summary>
        IDisplaySettingsService DisplaySettings { get; }

        /// <summary>
        /// Gets the native orientation of the current display.
        /// </summary>
        DisplayOrientation NativeOrientation { get; }

        /// <summary>
        /// Gets the available orientations of the current display.
        /// </summary>
        DisplayOrientations SupportedDisplayOrientations { get; }

        /// <summary>
        /// Gets the dimension for the primary display as expressed in native orientation.
        /// </summary>
        Size PrimaryDisplayResolution { get; }

        /// <summary>
        /// Gets the orientation of the captured bitmaps.
        /// </summary>
        BitmapOrientation BitmapOrientation { get; }

        /// <summary>
        /// Gets if the capture supports encoding the bitmaps.
        /// </summary>
        bool IsBitmapEncodingSupported { get; }

        /// <summary>
        /// Gets if the capture supports scaling the bitmaps.
        /// </summary>
        bool IsBitmapScalingSupported { get; }

        /// <summary>
        /// Get the device extension based on DeviceExtensionEnum.
        /// </summary>
        /// <param name="deviceExtensionEnum">Type of extension</param>
        /// <returns>Extension object</returns>
        DeviceExtension GetDeviceExtension(DeviceExtensionEnum deviceExtensionEnum);

        /// <summary>
        /// It must be possible to kill processes.
        /// </summary>
        /// <param name="processId">process ID</param>
        /// <param name="processName">process name</param>
        /// <param name="error">error message if any</param>
        /// <returns>success/error/not found</returns>
        KillProcessResponseCode KillProcess(int processId, string processName, out string error);

        /// <summary>
        /// It must be possible to remove applications.
        /// </summary>
        /// <param name="packageFullName">full name of package to be removed</param>
        /// <param name="error">error message if any</param>
        /// <returns>Success/failure</returns>
        UninstallationResponseCode RemovePackage(string packageFullName, out string error);

        /// <summary>
        /// It should be possible to launch Appshortcuts.
        /// </summary>
        ExecuteAppResponse LaunchShortcuts(string name, string path, string arguments);

        /// <summary>
        /// Notify whenever the Remote Control tool starts or stops streaming the display.
        /// </summary>
        void OnStreamingStateChanged(StreamingState state, int displayId);

        /// <summary>
        /// Gets if the instance has been disposed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Method to enable display device extensions
        /// </summary>
        /// <returns>enumerator of display device extensions</returns>
        IEnumerable<DeviceExtensionEnum> GetSupportedDeviceExtensions();

        /// <summary>
        /// Gets the status of whiteboard feature supported or not
        /// </summary>
        bool IsWhiteboardSupported { get; }

        /// <summary>
        /// Reports whether the platform requires a capture permission before the screen can be
        /// captured.
        /// </summary>
        bool GetIsDisplayCaptureSecurityEnabled();

        /// <summary>
        /// Tells the caller whether to show the user the steps for granting screen recording
        /// access.
        /// </summary>
        bool ShouldShowScreenRecordingSteps();

        /// <summary>
        /// Asks the platform to prompt for the capture permissions reported by
        /// GetIsDisplayCaptureSecurityEnabled.
        /// </summary>
        void RequestDisplayCaptureSecurityPermissions();

        /// <summary>
        /// Called when a display becomes the one being streamed; the argument is the newly active
        /// display.
        /// </summary>
        void DisplayDeviceActivated(IDisplayDevice activeDevice);

        /// <summary>
        /// Called when a display stops being the streamed one; the parameter name is kept even
        /// though it is the display being deactivated.
        /// </summary>
        void DisplayDeviceDeactivated(IDisplayDevice activeDevice);

        /// <summary>
        /// Lets the caller tell whether the device's screen is currently locked.
        /// </summary>
        bool IsScreenLocked();
    }
}
