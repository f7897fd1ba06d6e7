using System.Collections.Generic;
using System.Threading.Tasks;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Device;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;

namespace VeltaLio.Application.Agent
{
    /// <summary>
    /// The agent's device controller as the IPC services, the registration sync and the agent
    /// program use it; DeviceController is its implementation.
    /// </summary>
    public interface IDeviceController
    {
        IEnrollmentInfo EnrollmentInfo { get; }

        bool IsEnrolled { get; }

        bool IsInSession { get; }

        void ReloadEnrollmentInfo();

        Task<VeltaLio.Net.Pipes.ActionStatus> RegisterAsync(RegistrationInfo registrationInfo);

        Task<bool> UnregisterAsync();

        Task<bool> Connect(DeviceConnectModel deviceConnectModel, int milliseconds = 180000);

        Task<bool> ConnectOnce(int deviceOwnership = 0, int milliseconds = 30000);

        Task<bool> CheckUpdateDeviceInfoAsync();

        Task<bool> AcquirePushNotificationHandleAsync();

        VeltaLio.Net.Pipes.EnrollmentInfo GetEnrollmentInfo();

        ViewModel GetMasterData();

        ViewModel LoadTools();

        void RegisterTools();

        RemoteControlTool GetDisplays();

        RemoteControlTool GetActiveDisplay();

        Task DisconnectAsync(ushort toolId);

        void Pause(int displayID);

        void Resume(int displayID);

        void ElevateFeatureResponse(int featureId, bool response);

        void SendSecurtiyNotificationACL(string featureType);

        void ClearSecurtiyNotificationACL(int intentId);

        void RegisterEventLoggerForUI();

        void UnRegisterEventLoggerForUI();

        string GetAuditFileFullPath();

        void SelfAppUninstall();

        void ShowInteractiveUI(string args = null);

        void CloseInteractiveUI();

        Task SendChatAsync(Communication.Messages.Message chatInfo);

        Task SendClipboardData(ClipboardData data);

        List<ClipboardFormat> GetClipboardSupportedFormats();

        Task<bool> GetLatestLocalePoliciesAsync(string locale);

        /// <summary>
        /// macOS check of a pipe peer's code signature, given the peer's socket handle.
        /// </summary>
        bool ValidatePeerForSigningCertificate(System.IntPtr socketHandle);
    }
}
