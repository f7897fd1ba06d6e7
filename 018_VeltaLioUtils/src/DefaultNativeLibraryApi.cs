/*
 * Loads native libraries, finds exported functions in them and unloads them. At each call it picks
 * the libdl functions dlopen, dlsym and dlclose on Linux or macOS, or the kernel32 loader on
 * Windows. A handle from LoadLibrary is meant for GetProcAddress and FreeLibrary on the same
 * platform. On a platform that matches none of the three checks, loading and lookup return
 * IntPtr.Zero and freeing does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Utils
{
#pragma warning disable SA1600 // Elements should be documented
    internal class DefaultNativeLibraryApi : INativeLibraryApi
#pragma warning restore SA1600 // Elements should be documented
    {
        /// <summary>
        /// Passed as the dlopen flags on Linux and macOS, so all undefined symbols are resolved
        /// when the library loads rather than on first call. The Windows loader takes no flags.
        /// </summary>
        private const int RTLD_NOW = 2;

        /// <summary>
        /// The Linux imports bind to libdl.so by name. The macOS set below binds the same three
        /// functions from libdl.dylib.
        /// </summary>
        [DllImport("libdl.so", EntryPoint = "dlopen")]
        private static extern IntPtr LinuxLoadLibrary(string libToLoad, int flags);

        [DllImport("libdl.so", EntryPoint = "dlsym")]
        private static extern IntPtr LinuxGetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("libdl.so", EntryPoint = "dlclose")]
        private static extern bool LinuxFreeLibrary(IntPtr hModule);

        [DllImport("libdl.dylib", EntryPoint = "dlopen")]
        private static extern IntPtr OSXLoadLibrary(string libToLoad, int flags);

        [DllImport("libdl.dylib", EntryPoint = "dlsym")]
        private static extern IntPtr OSXGetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("libdl.dylib", EntryPoint = "dlclose")]
        private static extern bool OSXFreeLibrary(IntPtr hModule);

        /// <summary>
        /// The Windows loader is reached through kernel32, and these three imports are public,
        /// unlike the Unix ones.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        public static extern IntPtr WindowsLoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        public static extern IntPtr WindowsGetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        public static extern bool WindowsFreeLibrary(IntPtr hModule);

        /// <inheritdoc/>
        public IntPtr LoadLibrary(string libToLoad)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return LinuxLoadLibrary(libToLoad, RTLD_NOW);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return OSXLoadLibrary(libToLoad, RTLD_NOW);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return WindowsLoadLibrary(libToLoad);
            }

            // No platform matched, so this returns a zero handle, the same value the native
            // loaders give on failure. Callers only need to test for one value.
            return IntPtr.Zero;
        }

        /// <inheritdoc/>
        public IntPtr GetProcAddress(IntPtr hModule, string procedureName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return LinuxGetProcAddress(hModule, procedureName);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return OSXGetProcAddress(hModule, procedureName);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return WindowsGetProcAddress(hModule, procedureName);
            }

            return IntPtr.Zero;
        }

        /// <inheritdoc/>
        public void FreeLibrary(IntPtr hModule)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // The native result is discarded, and this method reports nothing back to the
                // caller.
                LinuxFreeLibrary(hModule);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                OSXFreeLibrary(hModule);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                WindowsFreeLibrary(hModule);
            }
        }
    }
}
