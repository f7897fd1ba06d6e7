using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// user32 display, desktop-settings and input calls used by the agent services.
    /// </summary>
    public static class DisplayApis
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct ANIMATIONINFO
        {
            public uint cbSize;
            public int iMinAnimate;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SystemParametersInfo(uint uiAction, int uiParam, bool pvParam, SPIF fWinIni);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SystemParametersInfo(uint uiAction, int uiParam, ref bool pvParam, SPIF fWinIni);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SystemParametersInfo(uint uiAction, int uiParam, ref ANIMATIONINFO pvParam, SPIF fWinIni);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SystemParametersInfo(uint uiAction, int uiParam, string pvParam, SPIF fWinIni);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SystemParametersInfo(uint uiAction, int uiParam, StringBuilder pvParam, SPIF fWinIni);

        /// <summary>
        /// DEVMODE is laid out with an ANSI device name, so the ANSI entry points are used.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, uint dwflags, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll")]
        public static extern void mouse_event(uint dwFlags, int dx, int dy, uint dwData, IntPtr dwExtraInfo);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);
    }

    public enum SystemParametersInfoAction : uint
    {
        SPI_SETDESKWALLPAPER = 0x0014,
        SPI_SETDRAGFULLWINDOWS = 0x0025,
        SPI_GETDRAGFULLWINDOWS = 0x0026,
        SPI_GETANIMATION = 0x0048,
        SPI_SETANIMATION = 0x0049,
        SPI_GETDESKWALLPAPER = 0x0073,
    }

    [Flags]
    public enum SPIF : uint
    {
        SPIF_NONE = 0x00,
        SPIF_UPDATEINIFILE = 0x01,
        SPIF_SENDWININICHANGE = 0x02,
    }

    [Flags]
    public enum ChangeDisplaySettingsFlags : uint
    {
        CDS_UPDATEREGISTRY = 0x00000001,
        CDS_RESET = 0x40000000,
    }

    public enum EnumDisplaySettingsMode
    {
        ENUM_CURRENT_SETTINGS = -1,
        ENUM_REGISTRY_SETTINGS = -2,
    }

    public static class Constants
    {
        public const uint MOUSEEVENTF_MOVE = 0x0001;
        public const uint WM_SYSCOMMAND = 0x0112;
    }
}
