using Microsoft.Win32;

namespace VeltaLio.Windows.Utils.Helper
{
    public static class WindowsVersionCheck
    {
        /// <summary>
        /// WDA_EXCLUDEFROMCAPTURE (windows hidden from capture) exists from Windows 10 version 2004,
        /// build 19041. A system without that build number in the registry reports false.
        /// </summary>
        public static bool IsWDAExcludeFromCaptureSupported()
        {
            var build = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", null) as string;
            return int.TryParse(build, out int number) && number >= 19041;
        }
    }
}
