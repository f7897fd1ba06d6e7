/*
 * When the type is first used, it picks one platform elevation object. Elevate and Drop calls are
 * nested with a counter under a lock. Only the first Elevate raises privileges, and only the Drop
 * that brings the count back to zero lowers them, so the calls should be paired.
 */
using System.Runtime.InteropServices;

namespace VeltaLio.Utils
{
    /// <summary>
    /// process elevation utility which handles platform specific elevation activites.
    /// </summary>
    public static class ProcessElevationUtil
    {
        private static readonly IProcessElevation processElevation;

        private static int refCount;

        private static object lockObject;

        static ProcessElevationUtil()
        {
            refCount = 0;
            lockObject = new object();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                processElevation = new LinuxProcessElevation();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                processElevation = new MacProcessElevation();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                processElevation = new WindowsProcessElevation();
            }
        }

        /// <summary>
        /// Elevate privileges on current process.
        /// </summary>
        public static void Elevate()
        {
            lock (lockObject)
            {
                // Example: Elevate, Elevate, Drop leaves the count at 1 with privileges still
                // raised. A second Drop reaches 0 and lowers them.
                if (refCount == 0)
                {
                    processElevation.ElevatePrivileges();
                }

                refCount++;
            }
        }

        /// <summary>
        /// Drop privileges on current process.
        /// </summary>
        public static void Drop()
        {
            lock (lockObject)
            {
                if (refCount > 0)
                {
                    refCount--;
                }

                // This is checked even when the count was already zero, so an unpaired Drop still
                // asks the platform to drop privileges.
                if (refCount == 0)
                {
                    processElevation.DropPrivileges();
                }
            }
        }
    }
}
