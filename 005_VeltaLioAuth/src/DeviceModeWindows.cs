/*
 * Reports this Windows device's mode: kiosk state, lock state, Windows edition and server
 * installation type. Session facts come from a stored DesktopSessionInfo. It starts as a
 * placeholder and is replaced through SetDesktopSessionInfo; the kiosk properties and the IOT/LTSC
 * check read whichever one is stored. Lock state and locking are handed to DeviceModeHelper. The
 * server checks read the registry on every call and cache nothing.
 */
namespace VeltaLio.Auth
{
    using System;
    using VeltaLio.Diagnostics;
    using VeltaLio.Diagnostics.Device;
    using Microsoft.Win32;

    public class DeviceModeWindows : IDeviceMode
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string InstallationTypeValueName = "InstallationType";
        private const string ServerCoreInstallationType = "Server Core";
        private const string ServerInstallationType = "Server";

        /// <summary>
        /// Placeholder built from zero, empty, null and false arguments, so every read before
        /// SetDesktopSessionInfo sees these defaults.
        /// </summary>
        private DesktopSessionInfo sessionInfo = new DesktopSessionInfo(
                0u,
                string.Empty,
                (MdmAssignedAccess)null,
                string.Empty,
                false,
                false,
                false,
                false,
                false,
                0,
                string.Empty);

        public bool IsKioskMode
        {
            get { return this.sessionInfo.IsKioskMode; }
        }

        public bool IsKioskModeConfigured
        {
            get { return this.sessionInfo.IsKioskEnabled; }
        }

        public bool IsSystemLockedOrLoginScreen
        {
            get { return DeviceModeHelper.IsSystemLockedOrLoginScreen(); }
        }

        public void LockWorkStation()
        {
            DeviceModeHelper.LockWorkStation();
        }

        public DesktopSessionInfo GetDesktopSessionInfo()
        {
            return this.sessionInfo;
        }

        public void SetDesktopSessionInfo(DesktopSessionInfo sessionInfo)
        {
            // This log line tolerates a session with a null MdmAssignedAccess.
            Logger.LogVerbose(nameof(DeviceModeWindows), nameof(this.SetDesktopSessionInfo), $"SessionInfo SessionIdentifier: {sessionInfo.SessionId}, SID: {sessionInfo.Sid}, User: {sessionInfo.CurrentUser}, Config: {sessionInfo.MdmAssignedAccess?.Configuration}");
            this.sessionInfo = sessionInfo;
            // The stored MdmAssignedAccess is a new instance constructed from the given one, and
            // null stays null; the second log shows the values as they are stored.
            this.sessionInfo.MdmAssignedAccess = sessionInfo.MdmAssignedAccess == null ? null : new MdmAssignedAccess(sessionInfo.MdmAssignedAccess);
            Logger.LogVerbose(nameof(DeviceModeWindows), nameof(this.SetDesktopSessionInfo), $"SessionInfo SessionIdentifier: {this.sessionInfo.SessionId}, SID: {this.sessionInfo.Sid}, User: {this.sessionInfo.CurrentUser}, Config: {this.sessionInfo.MdmAssignedAccess?.Configuration}");
        }

        public int DeviceOwnership
        {
            get;
            set;
        }

        /// <summary>
        /// Device mode check function for devices for IOT and LTSC
        /// </summary>
        public bool IsOperatingSystemIotOrLtsc()
        {
            try
            {
                // The name comes from the stored session info, so it is empty until
                // SetDesktopSessionInfo supplies one.
                string osName = this.GetDesktopSessionInfo().OperatingSystemName;
                Logger.LogVerbose(nameof(DeviceModeWindows), nameof(this.IsOperatingSystemIotOrLtsc), "Operating System Name: " + osName);

                if (string.IsNullOrWhiteSpace(osName))
                {
                    Logger.LogVerbose(nameof(DeviceModeWindows), nameof(this.IsOperatingSystemIotOrLtsc), "OS Name is null or empty. Returning IsOperatingSystemIotOrLtsc: false");
                    return false;
                }

                // Lower-casing makes the test below case-insensitive: "Windows 10 IoT Enterprise"
                // becomes "windows 10 iot enterprise" and matches "iot". The markers match
                // anywhere in the name, not only as whole words.
                osName = osName.ToLowerInvariant();

                // Determines if the OS is IOT/LTSC or not
                if (osName.Contains("iot") || osName.Contains("ltsc"))
                {
                    Logger.LogVerbose(nameof(DeviceModeWindows), nameof(this.IsOperatingSystemIotOrLtsc), "OS Name " + osName + ". Returning IsOperatingSystemIotOrLtsc: true");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(DeviceModeWindows), nameof(this.IsOperatingSystemIotOrLtsc), "Error while retrieving OperatingSystem Name. Exception: " + ex.Message);
            }

            // Reached when the name holds neither marker, or when reading it threw.
            return false;
        }

        /// <summary>
        /// Device mode check for Windows Server Core.
        /// </summary>
        public bool IsServerCoreInstallation()
        {
            // True only for an InstallationType of "Server Core" (any case, after trimming); a
            // plain "Server" value gives false here.
            return CheckInstallationType(ServerCoreInstallationType);
        }

        /// <summary>
        /// Determines that the OS is server edition.
        /// </summary>
        /// <returns>True if the OS is server editions.</returns>
        public bool IsServerInstallation()
        {
            // Reads the registry up to twice and is true for "Server Core" or "Server", so every
            // Server Core result is also true here; a "Client" value gives false.
            return CheckInstallationType(ServerCoreInstallationType) || CheckInstallationType(ServerInstallationType);
        }

        /// <summary>
        /// Compares the trimmed InstallationType under HKLM CurrentVersion with the expected text,
        /// ignoring case; every missing-data or failure path returns false.
        /// </summary>
        private static bool CheckInstallationType(string expected)
        {
            try
            {
                // The 64-bit view makes a 32-bit process read the native key rather than the
                // redirected WOW6432Node copy.
                using (var baseKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    RegistryView.Registry64))
                using (var subKey = baseKey.OpenSubKey(CurrentVersionKey))
                {
                    // A missing key leaves subKey null, and a missing or non-string value fails
                    // the cast; both give null and end in the empty check below.
                    var installationType = subKey?.GetValue(InstallationTypeValueName) as string;
                    if (string.IsNullOrWhiteSpace(installationType))
                    {
                        Logger.LogWarning(
                            nameof(DeviceModeWindows),
                            nameof(CheckInstallationType),
                            "InstallationType value is missing or empty; treating OS as non-server.");
                        return false;
                    }

                    // Trimming lets " Server " equal "Server".
                    installationType = installationType.Trim();
                    Logger.LogVerbose(nameof(DeviceModeWindows), nameof(CheckInstallationType), "InstallationType: " + installationType);

                    return string.Equals(installationType, expected, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                // Any exception while opening or reading the key is logged, and the installation
                // counts as non-server.
                Logger.LogError(
                    nameof(DeviceModeWindows),
                    nameof(CheckInstallationType),
                    "Failed to read InstallationType from registry; treating as non-server. " + ex.Message);
                return false;
            }
        }
    }
}
