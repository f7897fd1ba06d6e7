using System;
using System.Runtime.InteropServices;
using VeltaLio.Windows.Utils.Interop.Natives;

namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// user32.dll functions: desktops.
    /// </summary>
    public static partial class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetThreadDesktop(uint threadId);

        /// <summary>
        /// A kernel32 export, kept beside the desktop call that takes its result.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetUserObjectInformationA")]
        public static extern bool GetUserObjectInformation(IntPtr obj, UserObjInfoValue index, IntPtr info, int length, ref int lengthNeeded);

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetUserObjectInformationA")]
        public static extern bool GetUserObjectInformation(IntPtr obj, UserObjInfoValue index, ref int info, int length, ref int lengthNeeded);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr OpenInputDesktop(uint flags, bool inherit, DesktopAccessRight desiredAccess);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetThreadDesktop(IntPtr desktop);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool CloseDesktop(IntPtr desktop);
    }
}
