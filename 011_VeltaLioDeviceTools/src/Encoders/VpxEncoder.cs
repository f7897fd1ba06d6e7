/*
 * Loads a native libvpx library once, from a folder under the assembly directory chosen by OS and
 * process architecture, and calls its encoder exports through Cdecl delegates. Each public method
 * maps onto the export of the same name. Each call looks that export up by name under one shared
 * lock, turns it into a delegate and invokes it. StartVpxEncoder is the only place that sets Width
 * and Height, and EncodedContent copies native output into a managed array. A failed library load
 * or a missing export throws ApplicationException.
 */
using VeltaLio.Diagnostics;
using VeltaLio.Utils;
using System;

namespace VeltaLio.Device.Tools.Encoders
{
    public static class VpxEncoder
    {
        /// <summary>
        /// Signature the StartVpxEncoder export is called through: cores is filled from
        /// Environment.ProcessorCount and bitrateType from the integer value of BitrateType (None
        /// 0, Cbr 1, Vbr 2).
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate void NativeStartVpxEncoder(
            int timebase_num,
            int timebase_den,
            int width,
            int height,
            int bitrate,
            bool realtime,
            int cores,
            int bitrateType);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate bool NativeEncode(byte[] rgba, bool forceKeyFrame);
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate int NativeEncodedContentSize();
        /// <summary>
        /// Returns a pointer to native memory. EncodedContent copies from it rather than handing
        /// the pointer to callers.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate IntPtr NativeEncodedContent();
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate void NativeStopVpxEncoder();

        // Annotation: The LibFileName is set to "libvpx" without extension, because the extension varies per OS.
        // The OS specific 'extension' is applied when the full library path is built.
        private static readonly string LibFileName = "libvpx";
        /// <summary>
        /// Module handle set by the static constructor. Every export lookup uses it.
        /// </summary>
        private static IntPtr libPtr;
        /// <summary>
        /// Serializes all native calls and the Width/Height updates. The native functions are
        /// invoked by only one thread at a time.
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// Dimensions from the last StartVpxEncoder call. They stay 0 until it runs, and
        /// StopVpxEncoder does not reset them.
        /// </summary>
        public static int Width { get; private set; }
        public static int Height { get; private set; }

        /// <summary>
        /// CodeBase is a file URI. UriBuilder.Path keeps escapes such as %20, UnescapeDataString
        /// restores the real characters, and GetDirectoryName drops the assembly file name.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Runs once, on first use of the class. If it throws, every later access to VpxEncoder
        /// fails with TypeInitializationException, so a missing library disables the whole type.
        /// </summary>
        static VpxEncoder()
        {
            // Annotation: Each OS has a more or less unique way to set the Environment.CurrentDirectory to the path
            // that reside's the executable, therefore we use a more 'robust' way to establish the path to
            // the executable and therefore also the path to the native libraries of interests located within the
            // 'native/lib/[os]/[architecture]' subfolders located in the same folder.
            // Example:
            // AssemblyDirectory
            //   |
            //   + native
            //     |
            //     + lib
            //       |
            //       + (os, e.g. linux)
            //         |
            //         + (process architecture, e.g. x64)
            //           |
            //           + (native library, e.g. libvpx.so)
            //
            //   + (the executable)

            string osFolderName = ((System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
                                    System.Runtime.InteropServices.OSPlatform.Linux)) ? "linux" :
                                    ((System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
                                System.Runtime.InteropServices.OSPlatform.OSX)) ? "osx" : "windows"));

            // Linux is tested first, then OSX. Any other OS falls back to the "windows" folder and
            // the "dll" extension.
            string NativeLibExt = ((System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
                                    System.Runtime.InteropServices.OSPlatform.Linux)) ? "so" :
                                  ((System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
                                      System.Runtime.InteropServices.OSPlatform.OSX)) ? "dylib" : "dll"));

            // On Linux with an X64 process this gives
            // AssemblyDirectory/native/lib/linux/x64/libvpx.so. ProcessArchitecture is lowercased,
            // so Arm64 becomes arm64.
            string fullLibPath = AssemblyDirectory + System.IO.Path.DirectorySeparatorChar +
               "native" + System.IO.Path.DirectorySeparatorChar +
               "lib" + System.IO.Path.DirectorySeparatorChar +
               osFolderName.ToLower() + System.IO.Path.DirectorySeparatorChar +
               System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString().ToLower() + System.IO.Path.DirectorySeparatorChar +
               LibFileName + "." + NativeLibExt;

            Logger.Log("Loading library: " + fullLibPath);

            libPtr = NativeLibraryManager.Api.LoadLibrary(fullLibPath);
            // A zero handle means the loader could not open the file at that path.
            if (libPtr == IntPtr.Zero)
            {
                Logger.LogError(nameof(VpxEncoder), nameof(VpxEncoder), "Failed to load library: " + fullLibPath);
                throw new ApplicationException("Can't load: " + fullLibPath);
            }

            Logger.Log("Loading done: " + fullLibPath);
        }

        public static void StartVpxEncoder(
            int timebase_num,
            int timebase_den,
            int width,
            int height,
            int bitrate,
            bool realtime,
            BitrateType bitrateType)
        {
            Logger.LogWarning(nameof(VpxEncoder), nameof(StartVpxEncoder), 
                              $"StartVpxEncoder timebase_num:{timebase_num} timebase_den:{timebase_den} width:{width} "
                             + $"height:{height} bitrate:{bitrate} realtime:{realtime} bitrateType:{bitrateType}");
            lock (lockObj)
            {
                // The export is resolved again on every call rather than cached. A missing export
                // therefore fails only when that method is used.
                IntPtr ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "StartVpxEncoder");
                if (ptr == IntPtr.Zero)
                    throw new ApplicationException("Can't get <StartVpxEncoder> function from " + LibFileName);

                var func = (NativeStartVpxEncoder)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(ptr, typeof(NativeStartVpxEncoder));
                // The native side receives the machine's logical processor count as its core
                // count, and the enum as an int, for example Vbr as 2.
                func.Invoke(timebase_num, timebase_den, width, height, bitrate, realtime, Environment.ProcessorCount, (int)bitrateType);
                // Width and Height are updated only if the native start call returned without
                // throwing.
                Width = width;
                Height = height;
            }
        }

        public static bool Encode(byte[] rgba, bool forceKeyFrame)
        {
            // A key-frame request is logged here. The flag itself is passed through to the native
            // Encode unchanged.
            if (forceKeyFrame)
            {
                Logger.LogWarning(nameof(VpxEncoder), nameof(Encode), $"Key frame requested");
            }

            lock (lockObj)
            {
                IntPtr ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "Encode");
                if (ptr == IntPtr.Zero)
                    throw new ApplicationException("Can't get <Encode> function from " + LibFileName);

                var func = (NativeEncode)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(ptr, typeof(NativeEncode));
                // The byte array is marshalled to native code, and the native bool result is
                // returned as is.
                return func.Invoke(rgba, forceKeyFrame);
            }
        }

        public static int EncodedContentSize()
        {
            lock (lockObj)
            {
                IntPtr ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "EncodedContentSize");
                if (ptr == IntPtr.Zero)
                    throw new ApplicationException("Can't get <EncodedContentSize> function from " + LibFileName);

                var func = (NativeEncodedContentSize)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(ptr, typeof(NativeEncodedContentSize));
                return func.Invoke();
            }
        }

        public static byte[] EncodedContent()
        {
            lock (lockObj)
            {
                IntPtr ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "EncodedContent");
                if (ptr == IntPtr.Zero)
                    throw new ApplicationException("Can't get <EncodedContent> function from " + LibFileName);

                var func = (NativeEncodedContent)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(ptr, typeof(NativeEncodedContent));
                // A zero pointer makes this method return null instead of an array.
                var encodedContent = func.Invoke();
                if (encodedContent == IntPtr.Zero)
                    return null;

                // This re-enters lockObj on the same thread. C# Monitor locks are reentrant, so it
                // does not deadlock, and the size is read within the same locked section as the
                // pointer.
                var encodedContentSize = EncodedContentSize();
                var buffer = new byte[encodedContentSize];
                // Copies exactly the reported number of bytes into a new managed array that the
                // caller owns. A size of 0 yields an empty array.
                System.Runtime.InteropServices.Marshal.Copy(encodedContent, buffer, 0, encodedContentSize);

                return buffer;
            }
        }

        /// <summary>
        /// Calls the native stop export under the lock and leaves the library loaded, so
        /// StartVpxEncoder can be called again later.
        /// </summary>
        public static void StopVpxEncoder()
        {
            lock (lockObj)
            {
                Logger.LogInformation(nameof(VpxEncoder), nameof(StopVpxEncoder), $"StopVpxEncoder");
                IntPtr ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "StopVpxEncoder");
                if (ptr == IntPtr.Zero)
                    throw new ApplicationException("Can't get <StopVpxEncoder> function from " + LibFileName);

                var func = (NativeStopVpxEncoder)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(ptr, typeof(NativeStopVpxEncoder));
                func.Invoke();
            }
        }
    }
}
