using VeltaLio.Device.Tools;
using VeltaLio.Device.Tools.Encoders;
using VeltaLio.Diagnostics;
using VeltaLio.Windows.Utils.Interop;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

using static VeltaLio.Windows.Utils.Interop.DisplayApis;
using VeltaLio.Application.Agent.Services;

namespace VeltaLio.Application.Agent.Services
{
    public abstract class InteropServiceBase
    {
        // *** DesktopThreadHandler ***
        protected DesktopThreadHandler desktopThreadHandler;

        public DesktopThreadHandler DesktopThreadHandler => desktopThreadHandler;

        protected InteropServiceBase(string desktopThreadName)
        {
            this.desktopThreadHandler = new DesktopThreadHandler(desktopThreadName, true);
        }

        /// <summary>
        /// Powers up monitor.
        /// </summary>
        /// <returns></returns>
        public bool PowerUpMonitor()
        {
            // Input and window messages must come from the thread attached to the interactive
            // desktop.
            var result = desktopThreadHandler.EnsureDesktopContext(() =>
            {
                try
                {
                    // A one-pixel move and its reverse count as user input to wake the display
                    // without moving the cursor.
                    DisplayApis.mouse_event(Constants.MOUSEEVENTF_MOVE, 0, 1, 0, IntPtr.Zero);
                    DisplayApis.mouse_event(Constants.MOUSEEVENTF_MOVE, 0, -1, 0, IntPtr.Zero);
                    IntPtr hWnd = VeltaLio.Windows.Utils.Interop.DisplayApis.GetForegroundWindow();
                    if (hWnd != IntPtr.Zero)
                    {
                        Logger.LogInformation(nameof(DxgiInteropService), nameof(PowerUpMonitor), "WakeMonitor (ForegroundWindow)");
                        // lParam −1 asks the monitor to power on. This needs a foreground window,
                        // so it fails when none exists.
                        DisplayApis.PostMessage(hWnd, Constants.WM_SYSCOMMAND, 0xF170 /* SC_MONITORPOWER */, new IntPtr(-1));
                        return true;
                    }
                    Logger.LogError(nameof(DxgiInteropService), nameof(PowerUpMonitor), "WakeMonitor failed!");
                    return false;
                }
                catch (Win32Exception ex)
                {
                    Logger.LogError(nameof(DxgiInteropService), nameof(PowerUpMonitor), ex);
                    return false;
                }
            });
            return result;
        }


        /// <summary>
        /// Starts the prevent sleep.
        /// </summary>
        /// <returns></returns>
        public bool StartPreventSleep()
        {
            var result = desktopThreadHandler.EnsureDesktopContext(() =>
            {
                try
                {
                    // With ES_CONTINUOUS the state persists on the desktop thread until it is
                    // reset. StopPreventSleep must run on that same thread.
                    const Kernel32.ExecutionStates esFlags = Kernel32.ExecutionStates.ES_CONTINUOUS
                        | Kernel32.ExecutionStates.ES_SYSTEM_REQUIRED /* Prevent entering standby/sleep mode */
                        | Kernel32.ExecutionStates.ES_DISPLAY_REQUIRED /* Prevent turning off display */;

                    var prev = Kernel32.SetThreadExecutionState(esFlags);
                    if (prev != default)
                    {
                        Logger.LogInformation(nameof(DxgiInteropService), nameof(StartPreventSleep), $"StartPreventSleep state: {prev} ThreadId: {Thread.CurrentThread.ManagedThreadId}");
                        return true;
                    }
                    else
                    {
                        Logger.LogError(nameof(DxgiInteropService), nameof(StartPreventSleep), $"StartPreventSleep state: {prev} ThreadId: {Thread.CurrentThread.ManagedThreadId}");
                        // A zero return, meaning failure, is only logged. The method still reports
                        // success.
                        return true;
                    }
                }
                catch (Win32Exception ex)
                {
                    Logger.LogError(nameof(DxgiInteropService), nameof(StartPreventSleep), ex);
                    return false;
                }
            });

            return result;
        }

        /// <summary>
        /// Stops the prevent sleep.
        /// </summary>
        /// <returns></returns>
        public bool StopPreventSleep()
        {
            var result = desktopThreadHandler.EnsureDesktopContext(() =>
            {
                try
                {
                    // ES_CONTINUOUS alone clears the system and display requirements set on this
                    // thread.
                    const Kernel32.ExecutionStates esFlags = Kernel32.ExecutionStates.ES_CONTINUOUS;

                    var prev = Kernel32.SetThreadExecutionState(esFlags);

                    if (prev != default)
                    {
                        Logger.LogInformation(nameof(DxgiInteropService), nameof(StopPreventSleep), $"StopPreventSleep state: {prev} ThreadId: {Thread.CurrentThread.ManagedThreadId}");
                        return true;
                    }
                    else
                    {
                        Logger.LogError(nameof(DxgiInteropService), nameof(StopPreventSleep), $"StopPreventSleep state: {prev} ThreadId: {Thread.CurrentThread.ManagedThreadId}");
                        return false;
                    }
                }
                catch (Win32Exception exception)
                {
                    Logger.LogError(nameof(DxgiInteropService), nameof(StopPreventSleep), exception);
                    return false;
                }
            });
            return result;
        }

        public void StopDesktopHandler()
        {
            desktopThreadHandler.Stop();
        }

        /// <summary>
        /// Gets the screen previews.
        /// </summary>
        /// <param name="thumbnailWidth">Width of the thumbnail.</param>
        /// <param name="quality">The quality.</param>
        /// <returns></returns>
        /// <exception cref="PlatformNotSupportedException">If the operating system not supported.</exception>
        public List<ScreenPreview> GetScreenPreviews(int thumbnailWidth, long quality)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            var screens = desktopThreadHandler.EnsureDesktopContext(() => GdiScreenCapture.CaptureAllScreens(thumbnailWidth, quality));

            // The index advances once per screen inside the closure. This relies on the call
            // running synchronously before the next loop iteration.
            var index = 0;
            foreach (var screen in screens)
            {
                screen.ScaledWidth = thumbnailWidth;
                screen.ScaledHeight = desktopThreadHandler.EnsureDesktopContext(() => GdiScreenCapture.GetScaledHeight(index++, thumbnailWidth));
            }

            return screens;
        }
    }
}
