/*
 * Reads and changes per-user desktop settings and display modes on Windows through
 * SystemParametersInfo, EnumDisplaySettings and ChangeDisplaySettingsEx. The drag, animation and
 * wallpaper pairs each make one SystemParametersInfo call and throw InvalidOperationException with
 * the last Win32 error code when it fails, so those setters return true whenever they return at
 * all. Resolution changes take a longer path: SetDisplayResolution gets a DEVMODE from
 * FindEnumeratedMode, which scans the driver's mode list. Only when nothing there matches does
 * BuildFallbackMode edit the current mode read by GetDeviceMode. Display-mode failures are logged
 * and reported as false rather than thrown.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using VeltaLio.Windows.Utils.Interop;

namespace VeltaLio.Application.Agent.Services
{
    public static class DeviceSettings
    {
        /// <summary>
        /// Category string passed to every Logger call in this class.
        /// </summary>
        private const string LogCategory = "DeviceSettings";
        /// <summary>
        /// Character capacity of the wallpaper path buffer, also passed as the buffer length so the
        /// two always agree.
        /// </summary>
        private const int StandardMaxPath = 260;
        /// <summary>
        /// Flags combined in GetLastWindowsError; with the allocate-buffer flag the system supplies
        /// the message storage, so no caller-sized buffer is needed.
        /// </summary>
        private const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
        private const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

        public static bool SetShowWindowContentsWhileDragging(bool showWindowContent)
        {
            // Convert.ToInt32 turns the flag into 1 or 0 for uiParam, where SPI_SETDRAGFULLWINDOWS
            // reads the new value. SPIF_UPDATEINIFILE stores it in the user profile, and
            // SPIF_SENDWININICHANGE broadcasts the change to running windows.
            bool status = DisplayApis.SystemParametersInfo((uint)SystemParametersInfoAction.SPI_SETDRAGFULLWINDOWS, Convert.ToInt32(showWindowContent), showWindowContent, SPIF.SPIF_SENDWININICHANGE | SPIF.SPIF_UPDATEINIFILE);
            if (!status)
            {
                throw new InvalidOperationException($"Failed to set drag behavior. Error: {Marshal.GetLastWin32Error()}");
            }
            return status;
        }

        public static bool GetShowWindowContentsWhileDraggingState()
        {
            bool isEnabled = false;
            // The call writes the current state into isEnabled; no update flags are passed because
            // nothing is changed.
            if (!DisplayApis.SystemParametersInfo((uint)SystemParametersInfoAction.SPI_GETDRAGFULLWINDOWS, 0, ref isEnabled, 0))
            {
                throw new InvalidOperationException($"Failed to get drag state. Error: {Marshal.GetLastWin32Error()}");
            }
            return isEnabled;
        }

        public static bool SetWindowAnimations(bool enable)
        {
            DisplayApis.ANIMATIONINFO animInfo = new DisplayApis.ANIMATIONINFO();
            // ANIMATIONINFO must carry its own size in cbSize, and the same size is passed as
            // uiParam; the animation actions reject the call when these do not describe the
            // structure.
            animInfo.cbSize = (UInt32)Marshal.SizeOf(typeof(DisplayApis.ANIMATIONINFO));
            // A nonzero iMinAnimate turns minimize and restore animation on, and zero turns it
            // off.
            animInfo.iMinAnimate = enable ? 1 : 0;
            bool status = DisplayApis.SystemParametersInfo((uint)SystemParametersInfoAction.SPI_SETANIMATION, (int)animInfo.cbSize, ref animInfo, SPIF.SPIF_SENDWININICHANGE | SPIF.SPIF_UPDATEINIFILE);
            if (!status)
            {
                throw new InvalidOperationException($"Failed to set animations. Error: {Marshal.GetLastWin32Error()}");
            }
            return status;
        }

        public static bool GetWindowAnimationsState()
        {
            DisplayApis.ANIMATIONINFO animInfo = new DisplayApis.ANIMATIONINFO();
            animInfo.cbSize = (UInt32)Marshal.SizeOf(typeof(DisplayApis.ANIMATIONINFO));
            if (DisplayApis.SystemParametersInfo((uint)SystemParametersInfoAction.SPI_GETANIMATION, (int)animInfo.cbSize, ref animInfo, SPIF.SPIF_NONE))
            {
               // Any nonzero value counts as enabled, not just 1.
               return animInfo.iMinAnimate != 0;
            }
            throw new InvalidOperationException($"Failed to get animation state. Error: {Marshal.GetLastWin32Error()}");
        }

        public static bool SetDesktopWallpaper(string wallpaperPath)
        {
            // The path goes in pvParam; uiParam is not used by this action and stays 0.
            bool status = DisplayApis.SystemParametersInfo((uint)SystemParametersInfoAction.SPI_SETDESKWALLPAPER, 0, wallpaperPath, SPIF.SPIF_SENDWININICHANGE | SPIF.SPIF_UPDATEINIFILE);
            if (!status)
            {
                throw new InvalidOperationException($"Failed to set desktop wallpaper. Error: {Marshal.GetLastWin32Error()}");
            }
            return status;
        }
        public static string GetDesktopWallpaper()
        {
            // Preallocated to StandardMaxPath characters so the native call has room to write the
            // path; the same number is passed as the buffer length.
            var wallpaperPathBuilder = new StringBuilder(StandardMaxPath);
            if (DisplayApis.SystemParametersInfo((uint)SystemParametersInfoAction.SPI_GETDESKWALLPAPER, StandardMaxPath, wallpaperPathBuilder, 0))
            {
                return wallpaperPathBuilder.ToString();
            }
            throw new InvalidOperationException($"Failed to get desktop wallpaper. Error: {Marshal.GetLastWin32Error()}");
            
        }

        public static bool SetDisplayResolution(DisplayResolution settings, string deviceName = null, int displayId = 0)
        {
            // Find the actual enumerated mode so the DEVMODE fields (pelsHeight, pelsWidth,
            // bitDepth, displayFrequency) are consistent with the system. Modifying a
            // DEVMODE from the current settings directly can produce an invalid mode.
            DEVMODE targetMode = FindEnumeratedMode(deviceName, settings);

            // Orientation is stored separately from resolution dimensions, so set it explicitly.
            targetMode.dmDisplayOrientation = (UInt32)settings.Orientation;

            Logger.LogInformation(LogCategory, nameof(SetDisplayResolution),
                $"Applying DEVMODE: {targetMode.dmPelsWidth}x{targetMode.dmPelsHeight} @{targetMode.dmDisplayFrequency}Hz " +
                $"{targetMode.dmBitsPerPel}bpp orientation={targetMode.dmDisplayOrientation} dmFields=0x{targetMode.dmFields:X8} " +
                $"on device '{deviceName ?? "(primary)"}'");

            // The first attempt both applies the mode and stores it in the registry; CDS_RESET
            // forces the change even when the requested mode equals the one in use.
            DisplayChangeResult result = (DisplayChangeResult)DisplayApis.ChangeDisplaySettingsEx(
                deviceName, ref targetMode, IntPtr.Zero,
                (uint)(ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_RESET),
                IntPtr.Zero);

            // If applying with CDS_UPDATEREGISTRY fails, retry once with CDS_RESET only so that
            // the display mode is applied for the current session without persisting across
            // reboots.
            if (result != DisplayChangeResult.Successful &&
                result != DisplayChangeResult.Restart)
            {
                Logger.LogWarning(LogCategory, nameof(SetDisplayResolution),
                    $"ChangeDisplaySettingsEx (registry+reset) failed with {result} for " +
                    $"{targetMode.dmPelsWidth}x{targetMode.dmPelsHeight} @{targetMode.dmDisplayFrequency}Hz " +
                    $"{targetMode.dmBitsPerPel}bpp on device '{deviceName ?? "(primary)"}'. Retrying with CDS_RESET only.");

                result = (DisplayChangeResult)DisplayApis.ChangeDisplaySettingsEx(
                    deviceName, ref targetMode, IntPtr.Zero,
                    (uint)ChangeDisplaySettingsFlags.CDS_RESET,
                    IntPtr.Zero);
            }

            if (result != DisplayChangeResult.Successful &&
                result != DisplayChangeResult.Restart)
            {
                Logger.LogWarning(LogCategory, nameof(SetDisplayResolution),
                    $"ChangeDisplaySettingsEx failed with {result} for {targetMode.dmPelsWidth}x{targetMode.dmPelsHeight} " +
                    $"@{targetMode.dmDisplayFrequency}Hz {targetMode.dmBitsPerPel}bpp on device '{deviceName ?? "(primary)"}'");
            }

            // Successful and Restart both yield true; any other code has already been logged above
            // and yields false, without an exception.
            return result == DisplayChangeResult.Successful ||
                   result == DisplayChangeResult.Restart;
        }

        /// <summary>
        /// Enumerate all available display modes and return the DEVMODE matching the requested
        /// resolution (and optional refresh rate). This ensures the returned mode has all fields
        /// set correctly, including pelsHeight, pelsWidth, bitDepth, and displayFrequency.
        /// </summary>
        private static DEVMODE FindEnumeratedMode(string deviceName, DisplayResolution settings)
        {
            // Reused for every enumeration call; each call overwrites it with the mode at that
            // index.
            DEVMODE devMode = new DEVMODE();
            devMode.Initialize();
            
            // Enumerate all available display settings to find our target resolution
            // Track the mode with the highest frequency as a fallback so we always prefer
            // a proper enumerated mode over falling back to the current device mode.
            DEVMODE bestFallbackMode = new DEVMODE();
            // Guards bestFallbackMode, which holds no enumerated data until the first resolution
            // match is seen.
            bool hasFallbackMode = false;
            int modeIndex = 0;
            // modeIndex++ passes 0, 1, 2 and so on. The loop ends at the first index
            // EnumDisplaySettings rejects, which is past the last mode.
            while (DisplayApis.EnumDisplaySettings(deviceName, modeIndex++, ref devMode))
            {
                // Only width, height and bit depth must match; the refresh rate is handled below.
                if (!IsResolutionMatch(devMode, settings))
                {
                    continue;
                }

                // If the caller requested a specific refresh rate, look for an exact match
                // before falling back to the closest enumerated mode.
                if (settings.Frequency > 0 && devMode.dmDisplayFrequency == (UInt32)settings.Frequency)
                {
                    // The first exact frequency match is returned at once, so later modes with the
                    // same rate are never examined.
                    return devMode;
                }

                // Track the highest-frequency match as a fallback in case no exact match is found.
                if (!hasFallbackMode || devMode.dmDisplayFrequency > bestFallbackMode.dmDisplayFrequency)
                {
                    // Example: a request for 1920x1080 32bpp at 75 Hz, with matching modes at 60
                    // and 144 Hz, finds no exact rate. The fallback becomes the 60 Hz mode and
                    // then the 144 Hz mode, so 144 Hz is returned. With Frequency 0 the exact
                    // branch never runs, and the highest rate always wins.
                    bestFallbackMode = devMode;
                    hasFallbackMode = true;
                }
            }

            // Reached only when no enumerated mode had the exact requested rate.
            if (hasFallbackMode)
            {
                LogEnumeratedModeResult(settings, bestFallbackMode);
                return bestFallbackMode;
            }

            // No enumerated mode had the requested size and depth at all.
            return BuildFallbackMode(deviceName, settings);
        }

        /// <summary>
        /// Returns true when a candidate DEVMODE matches the requested width, height, and bit depth.
        /// </summary>
        private static bool IsResolutionMatch(DEVMODE candidate, DisplayResolution settings)
        {
            // Orientation is not compared here; SetDisplayResolution sets it on the chosen mode
            // afterwards.
            return candidate.dmPelsWidth == settings.Width &&
                   candidate.dmPelsHeight == settings.Height &&
                   candidate.dmBitsPerPel == settings.BitCount;
        }

        private static void LogEnumeratedModeResult(DisplayResolution settings, DEVMODE mode)
        {
            // A warning is logged only when a specific rate was requested and missed. With
            // Frequency 0, taking the highest rate is the expected outcome and is logged as
            // information.
            if (settings.Frequency > 0)
            {
                Logger.LogWarning(LogCategory, nameof(FindEnumeratedMode),
                    $"No exact mode for {settings.Width}x{settings.Height}@{settings.Frequency}Hz; " +
                    $"using closest match @{mode.dmDisplayFrequency}Hz");
            }
            else
            {
                Logger.LogInformation(LogCategory, nameof(FindEnumeratedMode),
                    $"Found enumerated mode for {settings.Width}x{settings.Height}: " +
                    $"@{mode.dmDisplayFrequency}Hz {mode.dmBitsPerPel}bpp");
            }
        }

        private static DEVMODE BuildFallbackMode(string deviceName, DisplayResolution settings)
        {
            Logger.LogWarning(LogCategory, nameof(FindEnumeratedMode),
                $"No enumerated mode found for {settings.Width}x{settings.Height} {settings.BitCount}bpp; " +
                "falling back to modifying current DEVMODE");

            // Starts from the active mode, so fields not overwritten below keep their current
            // values. GetDeviceMode throws if that mode cannot be read.
            DEVMODE fallbackMode = GetDeviceMode(deviceName);
            fallbackMode.dmPelsWidth = settings.Width;
            fallbackMode.dmPelsHeight = settings.Height;
            fallbackMode.dmBitsPerPel = settings.BitCount;
            // A Frequency of 0 keeps the current refresh rate.
            if (settings.Frequency > 0)
            {
                fallbackMode.dmDisplayFrequency = settings.Frequency;
            }
            return fallbackMode;
        }

        public static DisplayResolution CreateDisplayResolutionObject(UInt16 index, DEVMODE mode)
        {
            // Copies the same width, height and bit depth that IsResolutionMatch compares, so an
            // enumerated mode converted here and passed back to SetDisplayResolution matches
            // itself. The orientation value is cast directly to DeviceOrientation.
            return new DisplayResolution
            {
                Index = index,
                Width = mode.dmPelsWidth,
                Height = mode.dmPelsHeight,
                Orientation = (DeviceOrientation)mode.dmDisplayOrientation,
                BitCount = mode.dmBitsPerPel,
                Frequency = mode.dmDisplayFrequency
            };
        }
        
        public static DEVMODE GetDeviceMode(string deviceName)
        {
            DEVMODE devMode = new DEVMODE();
            devMode.Initialize();
            // ENUM_CURRENT_SETTINGS is passed in place of a list index so that the call reads the
            // mode now in use.
            if (DisplayApis.EnumDisplaySettings(deviceName, (int)EnumDisplaySettingsMode.ENUM_CURRENT_SETTINGS, ref devMode))
            {
                return devMode;
            }

            // The exception message is the system text for the last Win32 error, not the bare
            // numeric code used by the other methods here.
            throw new InvalidOperationException(GetLastWindowsError());
        }

        private static string GetLastWindowsError()
        {
            int num = Marshal.GetLastWin32Error();
            // FormatMessage returns the number of characters written, or 0 on failure; in that
            // case a fixed text is returned instead.
            if (Kernel32.FormatMessage(FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS, 2048u, (uint)num, 0u, out var buffer, 0u, 0u) == 0)
            {
                return "Fatal error.";
            }

            return buffer;
        }
    }
}
