using VeltaLio.Utils;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Tools.RemoteControl.Alerts;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecInfo;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Contract for implementing a Remote Control tool
    /// </summary>
    public interface IRemoteControlClientTool : IClientTool, ITool, INotifyEvent, IDisposable
    {
        #region Fields
        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// PRIMARY Integration Point
        /// Capability of the Remote control tool. Platforms must specify 
        /// the features it supports.
        /// This priamry integration point can be added via a tuple(X, Y)
        /// where 
        /// X = Configurations/Platforms/[Os]/RemoteControlCapability.xml and 
        /// Y = String.Empty
        /// or
        /// X = String.Empty and 
        /// Y= [full path of the RemoteControlCapability.xml]
        /// </summary>
        string ApplyCapabilityXml { get; }

        /// <summary>
        /// Get and set the RC record permission.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        bool IsRecordAllowed { get; set; }

        /// <summary>
        /// Get and set the RC snapshot permission.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        bool IsSnapshotAllowed { get; set; }

        /// <summary>
        /// Get and set the RC clipboard permission.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        bool IsClipboardAllowed { get; set; }

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        AlertType RemoteControlAlert { get; set; }

        /// <summary>
        /// Gets or sets the requested elevation type. If the choice doesn't match
        /// what the Remote Control framework expects (if the remote elevation isn't
        /// allowed) the the request result into a rejection.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        ElevateRequestType RemoteControlElevateType { get; set; }

        /// <summary>
        /// Gets or sets the state of the Remote Control.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        RemoteControlMode RemoteControlMode { get; set; }

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        RemoteControlState RemoteControlState { get; set; }

        /// <summary>
        /// Represents and provides the underlaying platform's supported formats for the clipboard.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        List<ClipboardFormat> ClipboardSupportedFormats { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// AlertUpdateEvent is used to manage the Remote Control Alert at C#-level
        /// The event is raised whenever the Remote Control's alert is about to be changed
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        event EventHandler<AlertUpdateEventArgs> AlertUpdateEvent;

        /// <summary>
        /// To request elevated permissions on the device
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        event EventHandler<ElevateRequestEventArgs> ElevateRequestEvent;

        /// <summary>
        /// Raised when the streaming state changes.
        /// </summary>
        event EventHandler<StreamingEventArgs> StreamingStateChanged;
        #endregion

        #region Task/Async Methods

        /// <summary>
        /// Clears the security notification.
        /// </summary>
        /// <returns></returns>
        Task ClearSecurtiyNotificationAsync(int displayId = 0);

        /// <summary>
        /// Sends response for pending request
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task ElevateFeatureResponse(int featureId, bool response);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        int GetCurrentDisplayId();

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        IDisplayDeviceInfo GetDisplay(int displayId);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        IEnumerable<IDisplayDeviceInfo> GetDisplays();

        /// <summary>
        /// Gets if the feature has been enabled.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        RemoteControlMode GetRemoteControlMode(long featureId);

        /// <summary>
        /// Provides the feature that is asking for permission on RC.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        ElevateRequestType GetRequestedFeatureType(long featureId);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        StreamingState GetStreamingState(int displayId = 0);

        /// <summary>
        /// Gets if the feature has been enabled.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        bool IsAppShortcutsFeatureEnabled();

        /// <summary>
        /// Gets if the feature has been enabled.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        bool IsWhiteBoardFeatureEnabled();

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task<bool> Pause(int displayId = 0);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task<bool> Resume(int displayId = 0);

        /// <summary>
        /// Notify the capture it should start/resume transmitting frames.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        void Resumed();

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        void SendAlertCodeforDesktopSwitch();

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task<bool> SendAlertInMessageAsync(int alertCode);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task SendImageFrameAsync(ImageFramePost imageFrame, BitmapEncoderOptions bitmapEncoderOptions, CancellationToken cancellationToken);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task SendSecurtiyNotificationAsync(ClientSecurityPolicyType type = ClientSecurityPolicyType.PhiOrPciNotRequested, 
                                           string featureType = "None");

        /// <summary>
        /// Notify the capture it should stop transmitting frames.
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        void Suspended();

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task<bool> TogglePlayPause(int displayId = 0);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task SendClipboardData(ClipboardFormat dataformat, string plainText, string htmlText);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task SendStreamingMetricsAsync(StreamingMetrics streamingMetrics);

        /// <summary>
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        Task SendCodecParametersChangesAsync(CodecParametersChangedPost codecParametersChangedPost);

        /// <summary>
        /// Device Settings
        /// Responsibility: Bearer; XamarinLib
        /// </summary>
        CodecControlType SelectedCodecControlType { get; set; }
        #endregion
    }
}
