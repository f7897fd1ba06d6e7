namespace VeltaLio.Auth
{
    using System;
    using System.Runtime.InteropServices;
    using VeltaLio.Windows.Utils.Helper;

    /// <summary>
    /// Windows lock state and lock call, the twin of DeviceModeHelperMac. The system counts as
    /// locked or at the login screen while the input desktop is not the user's "Default" one.
    /// </summary>
    public static class DeviceModeHelper
    {
        [DllImport("user32.dll", EntryPoint = "LockWorkStation", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeLockWorkStation();

        public static bool LockWorkStation()
        {
            Diagnostics.Logger.LogVerbose(nameof(DeviceModeHelper), nameof(LockWorkStation), "Entered LockWorkStation");

            try
            {
                return NativeLockWorkStation();
            }
            catch (Exception e)
            {
                VeltaLio.Diagnostics.Logger.LogError(nameof(DeviceModeHelper), nameof(LockWorkStation), e);
            }

            return false;
        }

        public static bool IsSystemLockedOrLoginScreen()
        {
            var desktopName = DesktopHelper.Instance.GetDesktopName();
            return !string.IsNullOrEmpty(desktopName) && !string.Equals(desktopName, "Default", StringComparison.OrdinalIgnoreCase);
        }
    }
}
