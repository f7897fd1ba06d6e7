namespace VeltaLio.Auth
{
    using VeltaLio.Diagnostics.Device;

    /// <summary>
    /// What the authenticator asks of the device: kiosk, lock and server state, the desktop
    /// session, and the ownership the eligibility checks read.
    /// </summary>
    public interface IDeviceMode
    {
        bool IsKioskMode { get; }

        bool IsKioskModeConfigured { get; }

        bool IsSystemLockedOrLoginScreen { get; }

        DesktopSessionInfo GetDesktopSessionInfo();

        void SetDesktopSessionInfo(DesktopSessionInfo sessionInfo);

        void LockWorkStation();

        int DeviceOwnership { get; set; }

        bool IsOperatingSystemIotOrLtsc();

        bool IsServerCoreInstallation();

        bool IsServerInstallation();
    }
}
