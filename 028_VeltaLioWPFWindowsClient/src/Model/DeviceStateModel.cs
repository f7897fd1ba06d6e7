/*
 * Holds the client's shared device and session state as one lazily created instance, which the
 * other models here read from. Most properties are kept in ModelBase's value store, keyed by the
 * property's own name through GetValue and SetValue. The few plain auto-properties bypass that
 * store. The private constructor fills in the startup defaults. Reset clears the enrollment and
 * session flags, and SetAdminInfo builds the administrator label from whichever parts are present.
 */
using VeltaLio.Application.Communication.Interfaces.Types.Enum;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Diagnostics;
using VeltaLio.WPF.CustomControls;
using VeltaLio.WPF.CustomControls.Utils;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace VeltaLio.WPF.WindowsClient.Model
{
    public class DeviceStateModel : ModelBase
    {
        /// <summary>
        /// Created on the first read of Instance and never cleared here, so every caller shares one
        /// object for the whole process.
        /// </summary>
        private static DeviceStateModel instance = null;
        private const string DefaultAdminName = "Admin";

        /// <summary>
        /// The constructor captures SynchronizationContext.Current, so the context stored is the
        /// one on whichever thread first reads this property.
        /// </summary>
        public static DeviceStateModel Instance => instance ?? (instance = new DeviceStateModel());

        /// <summary>
        /// Each stored property below resolves its key from the name of the accessor that is
        /// running, so the getter and setter of one property share one entry.
        /// </summary>
        public string Pin
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsDebugMode
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public ObservableCollection<ushort> Tools
        {
            get => GetValue<ObservableCollection<ushort>>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsEnrolled
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsInSession
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public StatusType EnrollmentStatus
        {
            get => GetValue<StatusType>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public StatusType UnEnrollmentStatus
        {
            get => GetValue<StatusType>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public string AltDeviceId
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public string AnchorUrl
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        /// <summary>
        /// The setter also logs each assigned value, including the "Ready." set by the constructor.
        /// </summary>
        public string StatusMessage
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());
            set
            {
                SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
                Logger.Log(value);
            }
        }

        public string Version
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public StatusType StatusType
        {
            get => GetValue<StatusType>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsShowAuthDialog
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsShowHome
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsDeniedOrDisconnected
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsUnAttendedMode
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        /// <summary>
        /// FlagATTBranding, Notification, NotificationReferenceId, CurrentToolId, ProxyReferenceId
        /// and ShowProxy are plain auto-properties, so they never pass through SetValue like the
        /// stored properties do.
        /// </summary>
        public bool FlagATTBranding { get; set; }

        public bool HasPrivacyPolicyShown
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsToolSuspend
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public FlowDirection Layout
        {
            get => GetValue<FlowDirection>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public int Notification { get; set; }

        public int NotificationReferenceId { get; set; }

        public string UserConsentName
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public string TenantName
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public ushort CurrentToolId { get; set; }

        public int ProxyReferenceId { get; set; }

        public Visibility ConnectionModeVisibility
        {
            get => GetValue<Visibility>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public string AdminInfo
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());
            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool ShowProxy { get; set; }

        /// <summary>
        /// Passes the current synchronization context to ModelBase; the other models in this folder
        /// that do the same read DeviceStateModel.Instance.IsUnAttendedMode in their Init.
        /// </summary>
        private DeviceStateModel() :base(SynchronizationContext.Current)
        {
            Tools = new ObservableCollection<ushort>();
            StatusMessage = "Ready.";
            ConnectionModeVisibility = Visibility.Collapsed;
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            Version = String.Format("{0:D2}.{1:D2}.{2:D2}.{3:D3}", version.Major, version.Minor, version.Build, version.Revision);
            // A missing "debug" app setting gives null, which TryParse rejects, so the result is
            // false. "true" or "True" gives true.
            IsDebugMode = Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["debug"], out var debug) && debug;
            IsShowAuthDialog = false;
            FlagATTBranding=false;
            TenantName = "assist";
            AdminInfo = DefaultAdminName;
        }

        /// <summary>
        /// A linear membership test on Tools; the id must already have been added to the collection
        /// by other code.
        /// </summary>
        public bool ToolExist(ushort toolid)
        {
            return Tools.Contains(toolid);
        }

        /// <summary>
        /// Clears only the enrollment, auth-dialog, session and denied flags and restores the
        /// default admin label. Tools, Pin, status and tenant values are kept.
        /// </summary>
        public void Reset()
        {
            IsEnrolled = false;
            // The chained assignment yields false, and that value is then copied into IsInSession
            // and IsDeniedOrDisconnected.
            var isShowAuthDialog = IsShowAuthDialog = false;
            IsInSession = isShowAuthDialog;
            IsDeniedOrDisconnected = isShowAuthDialog;
            AdminInfo = DefaultAdminName;
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all count as missing. ("A", "B") gives "A (B)",
        /// ("A", " ") gives "A", (null, "B") gives "B", and (" ", null) falls back to "Admin".
        /// </summary>
        public void SetAdminInfo(string adminName, string adminEmail)
        {
            if (string.IsNullOrWhiteSpace(adminName) && string.IsNullOrWhiteSpace(adminEmail))
            {
                Logger.LogVerbose(GetType().Name, nameof(SetAdminInfo), $" AdminInfo Not Available");
                // Instance is the same object as this, because the private constructor is reached
                // only through Instance.
                Instance.AdminInfo = DefaultAdminName;
                return;
            }

            if (!string.IsNullOrWhiteSpace(adminName) && !string.IsNullOrWhiteSpace(adminEmail))
            {
                Instance.AdminInfo = $"{adminName} ({adminEmail})";
            }
            else if (!string.IsNullOrWhiteSpace(adminName))
            {
                Instance.AdminInfo = adminName;
            }
            else if (!string.IsNullOrWhiteSpace(adminEmail))
            {
                Instance.AdminInfo = adminEmail;
            }
        }
    }
}
