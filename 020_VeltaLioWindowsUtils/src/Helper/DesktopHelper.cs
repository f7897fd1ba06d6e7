/*
 * Tracks which Windows desktop currently receives input and reads the mouse-wheel scroll settings,
 * through one shared instance. The constructor and both Update methods call GetDesktopName, which
 * opens the input desktop, reads its name and closes it again. They store the result in the
 * lock-guarded DesktopName, and the Update methods then raise their events. EnsureInputDesktop
 * checks whether the calling thread's desktop is the input one and, if not, moves the thread onto
 * it. The wheel getters read the current user's Control Panel\Desktop registry values and cache
 * them after the first successful read.
 */
using VeltaLio.Diagnostics;
using System;
using VeltaLio.Windows.Utils.Interop;
using VeltaLio.Windows.Utils.Interop.Natives;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace VeltaLio.Windows.Utils.Helper
{
    public class DesktopHelper
    {
        /// <summary>
        /// The private constructor allows no other instance, and building this one reads the
        /// desktop name once.
        /// </summary>
        public static readonly DesktopHelper Instance = new DesktopHelper();

        private string _desktopName = string.Empty;
        /// <summary>
        /// Serializes reads and writes of _desktopName made through DesktopName.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// -1 means not yet read; a wheel getter reloads from the registry while its field stays
        /// negative.
        /// </summary>
        private int scrollLines = -1;
        private int scrollChars = -1;
        /// <summary>
        /// Raised by UpdateSessionSwitch with the reason it was given, after DesktopName has been
        /// refreshed.
        /// </summary>
        public event EventHandler<int>? SessionSwitch;
        public event EventHandler? DisplaySettingsChanged;

        public bool IsRunningAsSystem { get; set; }
        public string DesktopName
        {
            get
            {
                lock (_lock)
                {
                    return _desktopName;
                }
            }
            set
            {
                lock (_lock)
                {
                    _desktopName = value;
                }
            }
        }

        private DesktopHelper()
        {
            DesktopName = GetDesktopName();
        }

        /// <summary>
        /// The name is refreshed before the event is raised, so handlers that read DesktopName see
        /// the desktop in effect after the change.
        /// </summary>
        public void UpdateDisplaySettingsChanged()
        {
            DesktopName = GetDesktopName();
            DisplaySettingsChanged?.Invoke(this, EventArgs.Empty);
        }
        public void UpdateSessionSwitch(int reason)
        {
            DesktopName = GetDesktopName();
            SessionSwitch?.Invoke(this, reason);
        }
        /// <summary>
        /// Moves the calling thread onto the input desktop when its current desktop is not
        /// receiving input, and returns the opened handle. Returns IntPtr.Zero when the thread
        /// desktop is not found, already takes input, or the input desktop cannot be opened.
        /// </summary>
        public IntPtr EnsureInputDesktop()
        {
            var currentThreadDesktop = User32.GetThreadDesktop(User32.GetCurrentThreadId());
            if (currentThreadDesktop != IntPtr.Zero)
            {
                int length = 0;
                // This first call passes no buffer and only reports in length the size the UOI_IO
                // value needs.
                User32.GetUserObjectInformation(currentThreadDesktop, UserObjInfoValue.UOI_IO, IntPtr.Zero, 0, ref length);
                if (length > 0)
                {
                    int desktopInput = 0;

                    // A UOI_IO value of 0 means the thread's desktop is not the one receiving user
                    // input.
                    if (User32.GetUserObjectInformation(currentThreadDesktop, UserObjInfoValue.UOI_IO, ref desktopInput, length, ref length) && desktopInput == 0)
                    {
                        var inputDesktop = User32.OpenInputDesktop(0, true,
                            DesktopAccessRight.DESKTOP_HOOKCONTROL | DesktopAccessRight.DESKTOP_JOURNALPLAYBACK |
                            DesktopAccessRight.DESKTOP_READOBJECTS | DesktopAccessRight.DESKTOP_WRITEOBJECTS);
                        if (inputDesktop != IntPtr.Zero)
                        {
                            // Binds this thread to the opened desktop; the handle is not closed
                            // here but returned to the caller.
                            User32.SetThreadDesktop(inputDesktop);

                            return inputDesktop;
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns the input desktop's name. It returns "Winlogon" when the name query fails or
        /// reports zero length, "Unknown" when the input desktop cannot be opened, and an empty
        /// string if an exception is thrown.
        /// </summary>
        public string GetDesktopName()
        {
            string result = string.Empty;
            IntPtr desktopHandle = IntPtr.Zero;
            IntPtr desktopExHandle = IntPtr.Zero;
            try
            {
                desktopHandle = User32.OpenInputDesktop(0, false, DesktopAccessRight.DESKTOP_SWITCHDESKTOP);
                if (desktopHandle != IntPtr.Zero)
                {
                    int length = 0;
                    // This size probe fills length with the byte count needed, which sizes the
                    // unmanaged buffer below.
                    User32.GetUserObjectInformation(desktopHandle, UserObjInfoValue.UOI_NAME, IntPtr.Zero, 0, ref length);
                    desktopExHandle = Marshal.AllocHGlobal(length);
                    if (User32.GetUserObjectInformation(desktopHandle, UserObjInfoValue.UOI_NAME, desktopExHandle, length, ref length) && length > 0)
                    {
                        result = Marshal.PtrToStringAnsi(desktopExHandle);
                        Logger.LogInformation(nameof(DesktopHelper), nameof(GetDesktopName), "GetDesktopName: " + result);
                    }
                    else
                    {
                        result = "Winlogon";
                        Logger.LogInformation(nameof(DesktopHelper), nameof(GetDesktopName), "Returning default desktop: " + result);
                    }
                }
                else
                {
                    result = "Unknown";
                    Logger.LogError(nameof(DesktopHelper), nameof(GetDesktopName), "Failed to open input desktop");
                }
            }
            catch (Exception ex)
            {
                Logger.LogCritical(nameof(DesktopHelper), nameof(GetDesktopName), ex.Message);
            }
            finally
            {
                // This finally block frees the name buffer and closes the desktop handle on every
                // path, including after an exception.
                if (desktopExHandle != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(desktopExHandle);
                }
                if (desktopHandle != IntPtr.Zero)
                {
                    bool closed = User32.CloseDesktop(desktopHandle);
                    Logger.LogVerbose(nameof(DesktopHelper), nameof(GetDesktopName), $"CloseDesktop: {closed}");
                }
            }
            return result;
        }

        /// <summary>
        /// Returns WheelScrollLines, cached after the first read. A missing value converts to 0 and
        /// is cached. A non-numeric value throws, is logged and returns 1, and it leaves the cache
        /// at -1 so the next call tries again.
        /// </summary>
        public int GetWheelScrollLines()
        {
            try
            {
                if (scrollLines < 0)
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
                    {
                        if (registryKey != null)
                        {
                            string value = (string)registryKey.GetValue("WheelScrollLines");
                            scrollLines = Convert.ToInt32(value);
                        }
                    }
                }

                return scrollLines;
            }
            catch (Exception ex)
            {
                Logger.LogCritical(nameof(DesktopHelper), nameof(GetWheelScrollLines), ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// Uses the same caching and fallbacks as GetWheelScrollLines, for the WheelScrollChars
        /// value.
        /// </summary>
        public int GetWheelScrollChars()
        {
            try
            {
                if (scrollChars < 0)
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
                    {
                        if (registryKey != null)
                        {
                            string value = (string)registryKey.GetValue("WheelScrollChars");
                            scrollChars = Convert.ToInt32(value);
                        }
                    }
                }

                return scrollChars;
            }
            catch (Exception ex)
            {
                Logger.LogCritical(nameof(DesktopHelper), nameof(GetWheelScrollChars), ex.Message);
            }
            return 1;
        }

    }
}
