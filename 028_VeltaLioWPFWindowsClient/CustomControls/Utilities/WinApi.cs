using System;
using System.Runtime.InteropServices;

namespace VeltaLio.WPF.CustomControls.Utilities
{
    /// <summary>
    /// user32 calls that let a second launch of the client bring the running copy to the front:
    /// both register the same named window message, the second posts it to every top-level window,
    /// and the first copy's window answers it.
    /// </summary>
    public static class WinApi
    {
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Registers the message named by string.Format(format, args); the same name gives the same
        /// number in every process of the session.
        /// </summary>
        public static int RegisterWindowMessage(string format, params object[] args)
        {
            return RegisterWindowMessage(string.Format(format, args));
        }

        /// <summary>
        /// Posts the registered message to all top-level windows.
        /// </summary>
        public static void ShowFirstInstance(int message)
        {
            PostMessage(HWND_BROADCAST, message, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
