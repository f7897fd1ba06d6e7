using VeltaLio.Application.Agent;
using VeltaLio.Application.Agent.Services;
using VeltaLio.Application.Agent.Services.RegistrationSync;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Auth;
using VeltaLio.Channels;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Configuration;
using VeltaLio.Configuration.SessionInfo;
using VeltaLio.Device;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using ActionStatus = VeltaLio.Net.Pipes.ActionStatus;
using VeltaLio.Serialization;
using VeltaLio.Windows.Agent.App;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Threading.Tasks;

namespace VeltaLio.Windows.Agent.App
{
    /// <summary>
    /// A single instance is built in the static constructor and owns the device controller and
    /// registration sync service.
    /// </summary>
    internal class ApplicationManager
    {
        /// <summary>
        /// Instance of ApplicationManager
        /// </summary>
        public static ApplicationManager Instance { get; private set; }

        /// <summary>
        /// ControllerFacade for wrapping communication towards devicecontrollers
        /// </summary>
        public IDeviceController DeviceController { get; set; }

        public RegistrationSyncService RegistrationSyncService { get; }

        static ApplicationManager()
        {
            Instance = new ApplicationManager();
        }

        /// <summary>
        /// Constructor for ApplicationManager
        /// </summary>
        private ApplicationManager()
        {
            var enrollmentInfo = new VeltaLio.Device.EnrollmentInfo();
            var anchorClient = new AnchorClient();
            var enrollerInfo = new Enroller(enrollmentInfo, anchorClient);
            // The enrollment info and anchor client are shared by the enroller and the device
            // controller.
            IDeviceController deviceController = DeviceHelper.CreateDeviceHelper(enrollmentInfo, enrollerInfo, anchorClient);

            // Missing or non-integer "registrationSyncHubRetry" defaults to 1.
            if (!int.TryParse(ConfigurationManager.AppSettings["registrationSyncHubRetry"], out int hubRetry))
            {
                hubRetry = 1;
            }
            IRegistrationInfoProvider registrationInfoProviderHub = HubRegistrationInfoProvider.Create(hubRetry);
            IRegistrationInfoProvider registrationInfoProviderAssist = new AssistRegistrationInfoProvider(deviceController);
            // Missing or non-integer "registrationSyncIntervalMinutes" defaults to 720, that is 12
            // hours.
            if (!int.TryParse(ConfigurationManager.AppSettings["registrationSyncIntervalMinutes"], out int intervalMinutes))
            {
                intervalMinutes = 720;
            }
            IRegistrationSyncTrigger registrationInfoTrigger = new DefaultRegistrationSyncTrigger(intervalMinutes);

            this.DeviceController = deviceController;
            this.RegistrationSyncService = new RegistrationSyncService(registrationInfoProviderHub, registrationInfoProviderAssist, registrationInfoTrigger, deviceController);
        }

        /// <summary>
        /// Register the app to receive device communication.
        /// This is the first step towards registration with Workspace ONE Assist 
        /// </summary>
        /// <param name="message">Input parameters for registration i.e</param>
        /// <returns>
        /// Instance of ActionStatus
        /// Status codes : -1 Everything is fine
        /// Status codes : -2 Failed to setup enrollment
        /// Status codes : -3 Enrolled But need token and user login details
        /// Status codes : -4 Failed to setup device for remote support, showing login screen
        /// Status codes : -5 RegistrationType set to none
        ///</returns>
        internal async Task<ActionStatus> RegisterAsync(JMessage message)
        {
            // Message data must be a JToken; the whole root document is re-serialized and bound to
            // RegistrationInfo.
            RegistrationInfo registrationInfo = JsonConvert.DeserializeObject<RegistrationInfo>(((JToken)message.Data).Root.ToString());
            ActionStatus actionStatus = await DeviceController.RegisterAsync(registrationInfo).ConfigureAwait(false);

            // Reloaded after registering so the enrolled state logged and used afterwards reflects
            // what registration stored.
            DeviceController.EnrollmentInfo.Reload();

            Logger.LogWarning(nameof(ApplicationManager), nameof(RegisterAsync), $"IsEnrolled : {DeviceController.EnrollmentInfo.IsEnrolled}");
            return actionStatus;
        }

        /// <summary>
        /// Connect to assist other user
        /// </summary>
        /// <param name="deviceConnectModel">Input parameters used for connect</param>
        /// <returns>
        /// True if already in session or the connect succeeded, otherwise false
        ///  </returns>
        public async Task<bool> Connect(DeviceConnectModel deviceConnectModel)
        {
            try
            {
                // Being in session counts as success and skips the enrollment check and the
                // connect.
                if (DeviceController.IsInSession)
                {
                    Logger.LogWarning(nameof(ApplicationManager), nameof(Connect), "Skipping Connect - Already in session");
                    return true;
                }

                if (!DeviceController.IsEnrolled)
                {
                    Logger.LogWarning(nameof(ApplicationManager), nameof(Connect), $"Skipping Connect - Not enrolled");
                    return false;
                }

                DeviceController.EnrollmentInfo.Reload();
                // The timeout argument of 180000 ms is 3 minutes; any exception is logged and
                // reported as false.
                return await DeviceController.Connect(deviceConnectModel, 180000);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationManager), nameof(Connect), $"{ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Connect once to OTA
        /// </summary>
        /// <param name="deviceOwnership">Device ownership used for connect</param>
        /// <returns>
        /// True if the connect succeeded, otherwise false
        ///  </returns>
        public async Task<bool> ConnectOnce(int deviceOwnership = 0)
        {
            try
            {
                DeviceController.EnrollmentInfo.Reload();
                // Uses a shorter 30000 ms, that is 30 seconds, timeout than Connect.
                return await DeviceController.ConnectOnce(deviceOwnership, 30000);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationManager), nameof(ConnectOnce), $"{ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Connect to assist OTA
        /// </summary>
        public async Task RunOnce()
        {
            try
            {
                // An unenrolled device skips the connect and returns normally, so ShowOrHideUI
                // still clears its runOnce flag.
                if (!DeviceController.EnrollmentInfo.IsEnrolled)
                {
                    // Won't be enrolled for  WSA MenuApp Install
                    Logger.LogInformation(nameof(ApplicationManager), nameof(RunOnce), $"Skipping RunOnce - NotEnrolled");
                    return;
                }

                int deviceOwnership = SettingsDataContainer.Local.GetValue<int>("DeviceOwnership");
                // The ownership read from local settings is stored globally so later transactions
                // use the same value.
                DeviceMode.Instance.DeviceOwnership = deviceOwnership;  // Store and use it for all other transaction 
                var deviceConnectModel = new DeviceConnectModel(deviceOwnership, traceSource: "agent_startup");

                Logger.LogVerbose(nameof(ApplicationManager), nameof(RunOnce), $"RunOnce - DeviceOwnership: {deviceOwnership}; TraceCorrelationId: {deviceConnectModel.TraceCorrelationId}; WakeUpReason: {deviceConnectModel.TraceSource}");

                var actionStatus = await DeviceController.Connect(deviceConnectModel, 180000);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationManager), nameof(RunOnce), $"{ex.Message}");
            }
        }

        /// <summary>
        /// Remove the WSA device from the portal as well as from its local database
        /// </summary>
        public bool Unregister()
        {
            try
            {
                // Blocks on the async unregister; exceptions are logged and the result is false.
                return DeviceController.UnregisterAsync().Result;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationManager), nameof(Unregister), $"{ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Show the WSA user interface which contains WSA settings and allows user to connect to assist some one
        /// </summary>
        public async Task ShowUI()
        {
            await ProgramManager.Instance.ShowOrHideUI();
        }

        /// <summary>
        /// Return the device status  
        /// </summary>
        public EnrollmentStatus Status()
        {
            // Reads the stored IsEnrolled setting directly rather than the device controller's
            // enrollment info.
            if (!SettingsDataContainer.Local.GetValue<bool>("IsEnrolled"))
                return EnrollmentStatus.NotEnrolled;

            return EnrollmentStatus.Enrolled;
        }

        /// <summary>
        /// Returns the info about whether thi device is enrolled and if to what url.
        /// </summary>
        public VeltaLio.Net.Pipes.EnrollmentInfo GetEnrollmentInfo()
        {
            // Returns null when reading any setting fails, for example when AuthenticationMode is
            // not a valid integer.
            VeltaLio.Net.Pipes.EnrollmentInfo enrollmentInfo = null;
            try
            {
                enrollmentInfo = new VeltaLio.Net.Pipes.EnrollmentInfo
                {
                    AnchorUrl = SettingsDataContainer.Local.GetValue<string>("AnchorUrl"),
                    IsEnrolled = SettingsDataContainer.Local.GetValue<bool>("IsEnrolled"),
                    ConnectionType = Convert.ToInt32(SettingsDataContainer.Local.GetValue<string>("AuthenticationMode")),
                    TenantId = SettingsDataContainer.Local.GetValue<String>("TenantId")
                };
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationManager), nameof(GetEnrollmentInfo), ex);
            }
            return enrollmentInfo;
        }

        public static void RestoreDesktopSettings()
        {
            try
            {
                // Restore desktop settings
                DisplaySettings displaySettings = SessionInfoDataContainer.Local.GetDisplaySettings<DisplaySettings>();
                // With no saved display settings nothing is changed.
                if (displaySettings != null)
                {
                    // Make visual effects restore
                    DeviceSettings.SetWindowAnimations(displaySettings.IsAnimationEnabled);
                    DeviceSettings.SetShowWindowContentsWhileDragging(displaySettings.IsWindowContentEnabled);
                    // The wallpaper is restored only when it was enabled when the settings were
                    // saved.
                    if (displaySettings.IsWallpaperEnabled)
                    {
                        DeviceSettings.SetDesktopWallpaper(displaySettings.WallpaperPath);
                    }

                    // Make resolution restore
                    // Check if any changes needed
                    DisplayResolution currentResolution = DeviceSettings.CreateDisplayResolutionObject(0, DeviceSettings.GetDeviceMode(null));
                    DisplayResolution origDisplayResolution = Json.Deserialize<DisplayResolution>(displaySettings.DisplayResolution);
                    // The resolution is set only when width or height differ from the saved
                    // values, so an unchanged display is left alone.
                    if ((currentResolution.Width != origDisplayResolution.Width) || (currentResolution.Height != origDisplayResolution.Height))
                    {
                        DeviceSettings.SetDisplayResolution(origDisplayResolution);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationManager), nameof(RestoreDesktopSettings), ex);
            }
        }
    }
}
