/*
 * Keeps a JSON troubleshooting record of device data, enrollment state and history, the push
 * notification channel and session history. One shared instance, created on first use through
 * Local and replaceable with SetLocalContainer, holds the data, and every instance method reads
 * and writes through Local rather than through the instance it is called on. Each update follows
 * the same order: fetch the stored object or a fresh default, change it, store it back with
 * SetValue, then return it as a JToken. Enrollment and push values are copied from
 * SettingsDataContainer.Local.
 */
using VeltaLio.Configuration;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Configuration.Troubleshooting
{
    public class TroubleshootingDataContainer : JsonPersistentDataContainerBase
    {
        #region Constants

        /// <summary>
        /// Top-level keys in the stored JSON object; each one holds a whole serialized object
        /// (Device, Enrollment or PushNotification), which is replaced as a unit on every write.
        /// </summary>
        public const string KEY_DEVICE = "device";
        public const string KEY_ENROLLMENT = "enrollment";
        public const string KEY_PUSH_NOTIFICATION = "push_notification";

        #endregion

        #region Singleton

        /// <summary>
        /// Shared instance behind Local; it stays null until the first read of Local or a call to
        /// SetLocalContainer.
        /// </summary>
        private static TroubleshootingDataContainer localTroubleshootingDataContainer = null;
        private static object localLockObj = new object();
        /// <summary>
        /// Gets the local.
        /// </summary>
        /// <value>
        /// The local.
        /// </value>
        public static TroubleshootingDataContainer Local
        {
            get
            {
                // Local and SetLocalContainer take the same lock, so a first-use creation and a
                // replacement cannot run at the same time and leave two different instances in
                // play.
                lock (localLockObj)
                {
                    return localTroubleshootingDataContainer ??
                        (localTroubleshootingDataContainer = new TroubleshootingDataContainer(GetAppLogsFolder()));
                }
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TroubleshootingDataContainer"/> class.
        /// </summary>
        /// <param name="rootStoragePath">The root storage path.</param>
        private TroubleshootingDataContainer(string rootStoragePath)
            : base(rootStoragePath, dataObj: new JObject())
        {
        }
        /// <summary>
        /// Sets the local container.
        /// </summary>
        /// <param name="rootStoragePath">The root storage path.</param>
        public static void SetLocalContainer(string rootStoragePath)
        {
            // Replaces the shared instance outright, and later calls to Local return the new one.
            // References already taken from Local keep pointing at the old container and its root
            // path.
            lock (localLockObj)
            {
                localTroubleshootingDataContainer = CreateContainer(rootStoragePath);
            }
        }

        /// <summary>
        /// Creates the container.
        /// </summary>
        /// <param name="rootStoragePath">The root storage path.</param>
        private static TroubleshootingDataContainer CreateContainer(string rootStoragePath)
        {
            return new TroubleshootingDataContainer(rootStoragePath);
        }

        /// <summary>
        /// Called when [get file name].
        /// </summary>
        protected override string OnGetFileName()
        {
            // Name of the file inside the root storage path that holds this container's data.
            return "troubleshooting.json";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the device information.
        /// </summary>
        /// <param name="deviceInfo">The device information.</param>
        public void SetDeviceInfo<T>(T deviceInfo)
        {
            // Device info and capabilities share one Device object, so this must read the stored
            // object first. Writing a fresh Device would erase the capabilities saved earlier.
            var device = Local.GetDefaultValueIfNotExists<Device>(KEY_DEVICE, new Device());
            // A null argument is stored as an explicit JSON null token, so it never reaches
            // JToken.FromObject. Any other value is converted to a token, so T can be any
            // serializable type.
            device.Info = deviceInfo == null ? JValue.CreateNull() : JToken.FromObject(deviceInfo);
            Local.SetValue(KEY_DEVICE, device);
        }
        /// <summary>
        /// Gets the device information.
        /// </summary>
        public T GetDeviceInfo<T>()
        {
            var device = Local.GetDefaultValueIfNotExists<Device>(KEY_DEVICE, new Device());
            // Converts the stored token back to the caller's type. T does not have to match the
            // type that was originally stored, as long as the JSON can be mapped onto it.
            return device.Info.ToObject<T>();

        }

        /// <summary>
        /// Sets the device capabilities.
        /// </summary>
        /// <param name="deviceCaps">The device caps.</param>
        public void SetDeviceCapabilities<T>(T deviceCaps)
        {
            var device = Local.GetDefaultValueIfNotExists<Device>(KEY_DEVICE, new Device());
            // Same pattern as SetDeviceInfo. Only Capabilities is replaced, and the stored Info is
            // kept.
            device.Capabilities = deviceCaps == null ? JValue.CreateNull() : JToken.FromObject(deviceCaps);
            Local.SetValue(KEY_DEVICE, device);
        }

        /// <summary>
        /// Gets the device capabilities.
        /// </summary>
        public T GetDeviceCapabilities<T>()
        {
            var device = Local.GetDefaultValueIfNotExists<Device>(KEY_DEVICE, new Device());
            return device.Capabilities.ToObject<T>();
        }
        /// <summary>
        /// Updates the enrollment data from settings.
        /// </summary>
        public JToken UpdateEnrollmentDataFromSettings()
        {
            var enrollment = Local.GetDefaultValueIfNotExists<Enrollment>(KEY_ENROLLMENT, new Enrollment());
            // Active enrollment fields are copied from the settings container under these literal
            // keys. Missing keys give empty strings, so the record is still written when the
            // settings are not there.
            enrollment.Active.ServerUrl = SettingsDataContainer.Local.GetDefaultValueIfNotExists<string>("AnchorUrl", string.Empty);
            enrollment.Active.Tenant = SettingsDataContainer.Local.GetDefaultValueIfNotExists<string>("TenantId", string.Empty);
            enrollment.Active.Udid = SettingsDataContainer.Local.GetDefaultValueIfNotExists<string>("DeviceID", string.Empty);
            // The "o" format gives round-trip ISO 8601 text, and UtcNow makes every timestamp UTC.
            enrollment.Active.Timestamp = DateTime.UtcNow.ToString("o");
            // Uses the same mapping as AppendEnrollmentHistory: IsEnrolled true gives 0, while
            // false or missing gives -1.
            enrollment.Active.Status = ToEnrollmentStatus(SettingsDataContainer.Local.GetDefaultValueIfNotExists<bool>("IsEnrolled", false));
            Local.SetValue(KEY_ENROLLMENT, enrollment);
            return JToken.FromObject(enrollment);
        }
        /// <summary>
        /// Appends the enrollment history.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="udid">The udid.</param>
        /// <param name="isEnrolled">if set to <c>true</c> [is enrolled].</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="description">The description.</param>
        public JToken AppendEnrollmentHistory(string anchor, string tenantId, string udid, bool isEnrolled, int statusCode, string description)
        {
            var enrollment = Local.GetDefaultValueIfNotExists<Enrollment>(KEY_ENROLLMENT, new Enrollment());
            var enrollDetails = new EnrollmentDetails()
            {
                ServerUrl = anchor,
                Tenant = tenantId,
                Udid = udid,
                Timestamp = DateTime.UtcNow.ToString("o"),
                Status = ToEnrollmentStatus(isEnrolled),
                StatusCode = statusCode,
                Description = description
            };
            // The stored Enrollment, including its current Active entry, is loaded first, so the
            // new entry is added to the existing history rather than replacing it.
            enrollment.AppendHistory(enrollDetails);
            Local.SetValue(KEY_ENROLLMENT, enrollment);
            return JToken.FromObject(enrollment);
        }

        /// <summary>
        /// Updates the push notification channel.
        /// </summary>
        public JToken UpdatePushNotificationChannel()
        {
            // The same key text as SettingsDataConstant.PushNotificationHandle. An absent key
            // gives an empty string.
            var pushNotificationHandle = VeltaLio.Configuration.SettingsDataContainer.Local.GetDefaultValueIfNotExists<string>("PushNotificationHandle", string.Empty);
            var settings = Local.GetDefaultValueIfNotExists<PushNotification>(KEY_PUSH_NOTIFICATION, new PushNotification());
            // An empty or whitespace-only handle counts as no subscription. It clears Id and Type
            // and marks the channel invalid.
            if (!string.IsNullOrWhiteSpace(pushNotificationHandle))
            {
                // With a handle on a platform other than Windows or macOS, neither branch runs.
                // The previously stored values are kept and written back unchanged.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    settings.Id = pushNotificationHandle;
                    settings.Type = "WNS";
                    settings.Valid = true;
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    settings.Id = pushNotificationHandle;
                    settings.Type = "APNS";
                    settings.Valid = true;
                }
            }
            else
            {
                settings.Id = string.Empty;
                settings.Type = string.Empty;
                settings.Valid = false;
            }
            Local.SetValue(KEY_PUSH_NOTIFICATION, settings);
            return JToken.FromObject(settings);
        }
        /// <summary>
        /// Appends the session history.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="description">The description.</param>
        public JToken AppendSessionHistory(string handle, int statusCode, string description)
        {
            // Session history is loaded from and saved to Local through Sessions' own methods, not
            // through a key on this class. Loading comes before the append so that earlier entries
            // are kept.
            var sessions = new Sessions();
            sessions.ReadFromPersistantDataContainer(Local);
            var details = new SessionDetails()
            {
                Timestamp = DateTime.UtcNow.ToString("o"),
                Handle = handle,
                StatusCode = statusCode,
                Description = description
            };
            sessions.AppendHistory(details);
            sessions.SaveToPersistantDataContainer(Local);
            // Only the history collection is returned, not the whole Sessions object.
            return JToken.FromObject(sessions.History);
        }
        #region Helpers
        /// <summary>
        /// To the enrollment status.
        /// </summary>
        /// <param name="isEnrolled">if set to <c>true</c> [is enrolled].</param>
        private int ToEnrollmentStatus(bool isEnrolled)
        {
            // Example: isEnrolled true gives 0, and isEnrolled false gives -1.
            if (!isEnrolled) return -1;
            return 0;
        }

        #endregion
        #endregion
    }
}
