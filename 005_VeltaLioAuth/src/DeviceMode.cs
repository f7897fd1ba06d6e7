/*
 * Picks one platform-specific IDeviceMode the first time DeviceMode is used and exposes it through
 * the static Instance. The authentication code queries that object for kiosk, lock-screen,
 * ownership and OS state. DeviceMode forwards its kiosk, lock and session members to Instance,
 * while its ownership and OS checks answer on their own. The Linux object reports false everywhere
 * and does nothing on lock. The macOS object asks a native library for the lock state and to lock
 * the screen, through DeviceModeHelperMac, which logs failures and turns them into false.
 */
namespace VeltaLio.Auth
{
    using System;
    using System.Runtime.InteropServices;
    using VeltaLio.Diagnostics.Device;

    public class DeviceMode : IDeviceMode
    {
        /// <summary>
        /// Runs once per process, before Instance is first read. Any OS other than Windows or macOS
        /// gets the Linux object.
        /// </summary>
        static DeviceMode()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Instance = new DeviceModeWindows();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Instance = new DeviceModeMac();
            }
            else
            {
                Instance = new DeviceModeLinux();
            }
        }

        /// <summary>
        /// The internal setter lets code in this assembly replace the platform object.
        /// </summary>
        public static IDeviceMode Instance { get; internal set; }

        /// <summary>
        /// This and the members down to LockWorkStation answer by calling the platform object.
        /// </summary>
        public bool IsKioskMode
        {
            get
            {
                return Instance.IsKioskMode;
            }
        }
        public bool IsKioskModeConfigured
        {
            get
            {
                return Instance.IsKioskModeConfigured;
            }
        }

        public bool IsSystemLockedOrLoginScreen
        {
            get
            {
                return Instance.IsSystemLockedOrLoginScreen;
            }
        }

        public DesktopSessionInfo GetDesktopSessionInfo()
        {
            return Instance.GetDesktopSessionInfo();
        }

        public void SetDesktopSessionInfo(DesktopSessionInfo sessionInfo)
        {
            Instance.SetDesktopSessionInfo(sessionInfo);
        }

        public void LockWorkStation()
        {
            Instance.LockWorkStation();
        }
        /// <summary>
        /// Not forwarded: this property and the three methods below answer without consulting
        /// Instance.
        /// </summary>
        public int DeviceOwnership { get; set; }

        public bool IsOperatingSystemIotOrLtsc()
        {
            return false;
        }

        public bool IsServerCoreInstallation()
        {
            return false;
        }

        public bool IsServerInstallation()
        {
            return false;
        }
    }

    /// <summary>
    /// Reports no kiosk, no lock screen and no server or IoT OS. On Linux, CheckEligibility
    /// therefore never takes the kiosk, server or IoT branches, and GetUserAcceptanceAsync always
    /// prompts.
    /// </summary>
    class DeviceModeLinux : IDeviceMode
    {
        public bool IsKioskMode
        {
            get
            {
                return false;
            }
        }
        public bool IsKioskModeConfigured
        {
            get
            {
                return false;
            }
        }

        public bool IsSystemLockedOrLoginScreen
        {
            get
            {
                return false;
            }
        }

        public DesktopSessionInfo GetDesktopSessionInfo()
        {
            return default(DesktopSessionInfo);
        }

        public void SetDesktopSessionInfo(DesktopSessionInfo sessionInfo)
        {
        }

        /// <summary>
        /// Does nothing, so a None answer in GetUserAcceptanceAsync leaves a Linux session
        /// unlocked.
        /// </summary>
        public void LockWorkStation()
        {
        }

        /// <summary>
        /// A plain stored value that stays at the int default 0 until something assigns it.
        /// </summary>
        public int DeviceOwnership { get; set; }

        public bool IsOperatingSystemIotOrLtsc()
        {
            return false;
        }

        public bool IsServerCoreInstallation()
        {
            return false;
        }

        public bool IsServerInstallation()
        {
            return false;
        }
    }

    /// <summary>
    /// Only the lock state and locking go to native code; the kiosk checks always report false.
    /// </summary>
    class DeviceModeMac : IDeviceMode
    {
        public bool IsKioskMode
        {
            get
            {
                return false;
            }
        }
        public bool IsKioskModeConfigured
        {
            get
            {
                return false;
            }
        }

        public bool IsSystemLockedOrLoginScreen
        {
            get
            {
                return DeviceModeHelperMac.IsSystemLockedOrLoginScreen();
            }
        }

        public DesktopSessionInfo GetDesktopSessionInfo()
        {
            return default(DesktopSessionInfo);
        }

        public void SetDesktopSessionInfo(DesktopSessionInfo sessionInfo)
        {
        }

        /// <summary>
        /// The helper's true or false result is discarded here.
        /// </summary>
        public void LockWorkStation()
        {
            DeviceModeHelperMac.LockWorkStation();
        }

        public int DeviceOwnership { get; set; }

        public bool IsOperatingSystemIotOrLtsc()
        {
            return false;
        }

        public bool IsServerCoreInstallation()
        {
            return false;
        }

        public bool IsServerInstallation()
        {
            return false;
        }
    }

    public class DeviceModeHelperMac
    {
        /// <summary>
        /// Relative library path passed to the platform loader when a native method is first
        /// called.
        /// </summary>
        private const string REMOTE_LIB = "native/lib/osx/RemoteLib";

        [DllImport(REMOTE_LIB, EntryPoint = "lockScreen")]
        private static extern void LockScreen();

        /// <summary>
        /// The native result is marshalled as a one-byte boolean.
        /// </summary>
        [DllImport(REMOTE_LIB, EntryPoint = "isScreenLocked")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool IsScreenLocked();

        public static bool LockWorkStation()
        {
            Diagnostics.Logger.LogVerbose(nameof(DeviceModeHelperMac), nameof(LockWorkStation), "Entered LockWorkStation");

            try
            {
                // Any exception, such as a failure to load the library or entry point, is logged
                // and turned into false.
                LockScreen();
            }
            catch (Exception e)
            {
                VeltaLio.Diagnostics.Logger.LogError(nameof(DeviceModeHelperMac), nameof(LockWorkStation), e);
                return false;
            }

            // Returns true only when the native call completed.
            return true;
        }

        /// <summary>
        /// Any exception from the native check is logged and reported as not locked.
        /// GetUserAcceptanceAsync will then prompt instead of granting unattended directly.
        /// </summary>
        public static bool IsSystemLockedOrLoginScreen()
        {
            Diagnostics.Logger.LogVerbose(nameof(DeviceModeHelperMac), nameof(LockWorkStation), "Entered IsSystemLockedOrLoginScreen");

            try
            {
                return IsScreenLocked();
            }
            catch (Exception ex)
            {
                VeltaLio.Diagnostics.Logger.LogError(nameof(DeviceModeHelperMac), nameof(IsScreenLocked), ex);
            }

            return false;
        }
    }
}
