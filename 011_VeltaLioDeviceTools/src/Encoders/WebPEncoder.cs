using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using VeltaLio.Diagnostics;
using VeltaLio.Utils;

namespace VeltaLio.Device.Tools.Encoders
{
    [ExcludeFromCodeCoverage]
    public static class WebPEncoder
    {
        /// <summary>
        /// The library file name.
        /// </summary>
        static readonly string LibFileName;

        /// <summary>
        /// The library load happens once per process, on first use of the type; a failed load
        /// leaves libPtr at zero instead of throwing.
        /// </summary>
        static WebPEncoder()
        {
            LibFileName = "libwebp";
            Init();
        }

        /// <summary>
        /// Encode image as WEBP data.
        /// </summary>
        /// <param name="rawImagePtr">The raw image pointer.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="quality">The quality value: 1..100.</param>
        /// <returns>
        /// WEBP data.
        /// </returns>
        /// <exception cref="EncoderException">Can not encode WebP data.</exception>
        public static byte[] EncodeLossy(IntPtr rawImagePtr, int width, int height, int stride, int quality)
        {
            // The quality factor is passed to libwebp as a float; a result of zero means encoding
            // failed and no buffer is returned.
            var len = WebPEncodeBGRA(rawImagePtr, width, height, stride, quality, out IntPtr ptrToData);

            if (len == 0)
            {
                throw new EncoderException("Can not encode WebP data");
            }

            var data = new byte[len];

            // The native buffer is copied into managed memory so it can be released at once with
            // WebPFree.
            Marshal.Copy(ptrToData, data, 0, len);

            //Free memory
            if (ptrToData != IntPtr.Zero)
            {
                WebPFree(ptrToData);
            }

            return data;
        }

        /// <summary>
        /// Encode subimage region of rawImage to webp.
        /// </summary>
        /// <param name="fullImage">The full image source.</param>
        /// <param name="fullImageSize">Size of the image.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="subimageBox">The subimage box.</param>
        /// <returns>
        /// WEBP data.
        /// </returns>
        /// <exception cref="EncoderException">WebPEncoder not loaded.</exception>
        public static byte[] EncodeSubimageLossy(IntPtr fullImage, Size fullImageSize, int stride, Rectangle subimageBox)
        {
            // Checked here because Init only logs a load failure; EncodeLossy has no such check
            // and fails instead when it looks up the function.
            if (libPtr == IntPtr.Zero)
            {
                throw new EncoderException(LibFileName + " not loaded");
            }

            var fullPicture = new WebPPicture();
            var subPicture = new WebPPicture();

            try
            {
                // The picture must be initialised with the ABI version before any other call uses
                // it; a mismatched version returns 0.
                if (WebPPictureInitInternal(ref fullPicture) != 1)
                {
                    throw new EncoderException("Can't init WebPPictureInit");
                }

                // Fill full picture size
                fullPicture.width = fullImageSize.Width;
                // Width and height have to be set before the import, because the import allocates
                // the picture from them.
                fullPicture.height = fullImageSize.Height;

                // Set raw image data in BGRA
                fullPicture.use_argb = 1;

                // Check boundaries
                subimageBox.X = Math.Min(subimageBox.X, fullImageSize.Width);
                // X and Y are clamped to the image size and Width and Height are raised to at
                // least 1. The box is not shrunk, so a region that runs past the edge is left for
                // WebPPictureView to reject.
                subimageBox.Y = Math.Min(subimageBox.Y, fullImageSize.Height);
                subimageBox.Width = Math.Max(1, subimageBox.Width);
                subimageBox.Height = Math.Max(1, subimageBox.Height);

                // Import copies the caller's pixels into memory owned by fullPicture, which the
                // finally block releases.
                if (WebPPictureImportBGRA(ref fullPicture, fullImage, stride) != 1)
                {
                    throw new EncoderException("Can't allocate memory in WebPPictureImportBGRA");
                }

                // create a subimage
                if (WebPPictureView(ref fullPicture, subimageBox.Left, subimageBox.Top, subimageBox.Width, subimageBox.Height, ref subPicture) != 1)
                {
                    throw new EncoderException("Can't allocate memory in WebPPictureImportBGRA");
                }

                // The view's argb_stride counts pixels, so it is multiplied by 4 to get bytes for
                // the BGRA encoder. Quality is fixed at 50 here.
                return EncodeLossy(subPicture.argb, subPicture.width, subPicture.height, subPicture.argb_stride * 4, 50);
            }
            finally
            {
                // Only fullPicture owns the pixel memory. subPicture is a view into that same
                // memory.
                if (fullPicture.argb != IntPtr.Zero)
                {
                    WebPPictureFree(ref fullPicture);
                }

                // The view holds pointers into fullPicture's buffer, which may already have been
                // freed above.
                if (subPicture.argb != IntPtr.Zero)
                {
                    WebPPictureFree(ref subPicture);
                }
            }
        }

        /// <summary>
        /// The native library handle.
        /// </summary>
        static IntPtr libPtr;

        /// <summary>
        /// Loads the native library.
        /// </summary>
        static void Init()
        {
            // A second call after a successful load does nothing; after a failed load it tries
            // again.
            if (libPtr == IntPtr.Zero)
            {
                string osname;
                string osext;

                // Any platform that is neither Windows nor OSX is treated as Linux.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    osname = "windows";
                    osext = "dll";
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    osname = "osx";
                    osext = "dylib";
                }
                else
                {
                    osname = "linux";
                    osext = "so";
                }

                // Construct the library full path
                var libFullPath = $"{AssemblyDirectory}{Path.DirectorySeparatorChar}native{Path.DirectorySeparatorChar}lib{Path.DirectorySeparatorChar}{osname.ToLower()}{Path.DirectorySeparatorChar}{RuntimeInformation.ProcessArchitecture.ToString().ToLower()}{Path.DirectorySeparatorChar}{LibFileName}.{osext}";

                // The path has the form <assembly dir>/native/lib/<os>/<arch>/libwebp.<ext>. For
                // example, on a 64-bit Windows process it ends in
                // native\lib\windows\x64\libwebp.dll.
                Logger.Log("Loading library: " + libFullPath);

                // Try to load library
                libPtr = NativeLibraryManager.Api.LoadLibrary(libFullPath);

                if (libPtr == IntPtr.Zero)
                {
                    Logger.LogError(nameof(WebPEncoder), nameof(WebPEncoder), "Failed to load library: " + libFullPath);
                    return;
                }

                Logger.Log("Loading done: " + libFullPath);
            }
        }

        /// <summary>
        /// Gets the assembly directory.
        /// </summary>
        /// <value>
        /// The assembly directory.
        /// </value>
        static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so its path is unescaped before the directory is taken; for
                // example %20 becomes a space.
                var codeBase = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                var path = Uri.UnescapeDataString(codeBase.Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// ABI version for libwebp.
        /// </summary>
        const int WEBP_DECODER_ABI_VERSION = 0x0208;

        /// <summary>
        /// Picture data structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
#pragma warning disable SA1652 // Enable XML documentation output.
        public struct WebPPicture
        {
            /// <summary>
            /// case 1: RGB.
            /// </summary>
            public int use_argb;

            /// <summary>
            /// color-space: should be YUV420 for now (=Y'CbCr). Value = 0
            /// </summary>
            public uint colorspace;

            /// <summary>
            /// width. Value = 4
            /// </summary>
            public int width;

            /// <summary>
            /// height. Value = 8
            /// </summary>
            public int height;

            /// <summary>
            /// Y-plane (or R/G/B if argb is used). Value = 12
            /// </summary>
            public IntPtr y;

            /// <summary>
            /// U-chroma U-plane. Value = 16
            /// </summary>
            public IntPtr u;

            /// <summary>
            /// V-chroma V-plane. Value = 20
            /// </summary>
            public IntPtr v;

            /// <summary>
            /// y_stride & uv_stride. Value = 24
            /// </summary>
            public int y_stride;

            /// <summary>
            /// uv stride. Value = 28
            /// </summary>
            public int uv_stride;

            /// <summary>
            /// alpha. Value = 32
            /// </summary>
            public IntPtr a;

            /// <summary>
            /// alpha plane stride. Value = 36
            /// </summary>
            public int a_stride;

            /// <summary>
            /// padding for later use: Value = 40.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.U4)]
            readonly uint[] pad1;

            /// <summary>
            /// Can point to the **ARGB** data. Value = 48.
            /// </summary>
            public IntPtr argb;

            /// <summary>
            /// ARGB stride. Value = 52.
            /// </summary>
            public int argb_stride;

            /// <summary>
            /// padding for later use. Value = 56.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.U4)]
            readonly uint[] pad2;

            /// <summary>
            /// can be set to NULL. Value = 68.
            /// </summary>
            public IntPtr writer;

            /// <summary>
            /// can be set to anything custom. Value = 76.
            /// </summary>
            public IntPtr custom_ptr;

            /// <summary>
            /// can be set to NULL. Value = 84.
            /// </summary>
            public int extra_info_type;

            /// <summary>
            /// can be set to NULL. Value = 88.
            /// </summary>
            public IntPtr extra_info;

            /// <summary>
            /// pointer to side statistics (updated only if not NULL). Value = 92.
            /// </summary>
            public IntPtr stats;

            /// <summary>
            /// error code in case of failure (not static access). Value = 96.
            /// </summary>
            public uint error_code;

            /// <summary>
            /// returns false in case of abort. Value = 100.
            /// </summary>
            public IntPtr progress_hook;

            /// <summary>
            /// client's data. Value = 108.
            /// </summary>
            public IntPtr user_data;

            /// <summary>
            /// padding for later use. Value = 116.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.U4)]
#pragma warning disable S1144 // Unused private types or members should be removed
            readonly uint[] pad3;

            /// <summary>
            /// pointer-sized padding for later use. Value = 128.
            /// </summary>
            readonly IntPtr padPtr1;

            /// <summary>
            /// pointer-sized padding for later use. Value = 132.
            /// </summary>
            readonly IntPtr padPtr2;

            /// <summary>
            /// padding for later use. Value = 136.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U4)]
            readonly uint[] pad3Tail;
#pragma warning restore S1144 // Unused private types or members should be removed

            /// <summary>
            /// row chunk of memory. Value = 168.
            /// </summary>
            readonly IntPtr memory_;

            /// <summary>
            /// extra pointers to WebPEncodingSetError(). Value = 172.
            /// </summary>
            readonly IntPtr memory_argb_;

            /// <summary>
            /// padding for later use. Value = 176. Total size: 184.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.SysInt)]
#pragma warning disable S1144 // Unused private types or members should be removed
            private readonly IntPtr[] pad4;
#pragma warning restore S1144 // Unused private types or members should be removed
        }
#pragma warning restore SA1652 // Enable XML documentation output.

        #region Native defenitions

#pragma warning disable SA1201 // Elements should appear in the correct order
        /// <summary>
        /// Function WebPPictureInitInternal().
        /// </summary>
        /// <param name="wpic">The weppicture.</param>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
#pragma warning disable SA1307 // Ignore member name
        delegate int NativeWebPPictureInitInternal(ref WebPPicture wpic, int version);

        /// <summary>
        /// Function WebPPictureImportBGRA().
        /// </summary>
        /// <param name="wpic">The picture.</param>
        /// <param name="bgra">The webp image data in BGRA colors.</param>
        /// <param name="stride">The stride.</param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int NativeWebPPictureImportBGRA(ref WebPPicture wpic, IntPtr bgra, int stride);

        /// <summary>
        /// Function WebPPictureView().
        /// Extracts a view from 'src' picture into 'dst'. The rectangle for the view
        /// is defined by the left-top corner pixel coordinates('left', 'top') as well
        /// as the width and height of the region('width', 'height').
        /// All the following attributes are pointers than to the original picture.
        /// No memory allocation is involved in creating the view_picture object.
        /// Note that the dst.fields (dst.y, dst.u etc.) are just mapped into the right
        /// position according to 'left' and 'top'. src and dst can't be the same object
        /// since no ownership transfer occurs.
        /// </summary>
        /// <param name="wpic">The picture.</param>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="dst">The subimage.</param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int NativeWebPPictureView(ref WebPPicture wpic, int left, int top, int width, int height, ref WebPPicture dst);

        /// <summary>
        /// Function void WebPPictureFree(WebPPicture* picture).
        /// </summary>
        /// <param name="wpic">The picture.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int NativeWebPPictureFree(ref WebPPicture wpic);

        /// <summary>
        /// Encode.
        /// </summary>
        /// <param name="bgra">The BGRA.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="quality_factor">The quality_factor.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int NativeWebPEncodeBGRA([In]IntPtr bgra, int width, int height, int stride, float quality_factor, out IntPtr output);

        /// <summary>
        /// Releases memory buffer.
        /// </summary>
        /// <param name="p">The ptr to free.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int NativeWebPFree(IntPtr p);
#pragma warning restore SA1201 // Elements should appear in the correct order
#pragma warning restore SA1307 // Ignore member name
        #endregion

        /// <summary>
        /// Using libwebp library Initializes the encoder for BGRA images.
        /// </summary>
        /// <param name="wpic">The weppicture.</param>
        /// <param name="version">The version.</param>
        /// <returns>
        /// 1 (version is right) OR 0 (version is wrong).
        /// </returns>
        /// <exception cref="EncoderException">Can't get <WebPConfigInitInternal> function from  + LibFileName</exception>
        static int WebPPictureInitInternal(
            ref WebPPicture wpic,
            int version = WEBP_DECODER_ABI_VERSION)
        {
            // get native func ptr
            var ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "WebPPictureInitInternal");

            // Each wrapper looks the function up again on every call and throws if the symbol is
            // missing, including when libPtr is zero.
            if (ptr == IntPtr.Zero)
            {
                throw new EncoderException("Can't get <WebPConfigInitInternal> function from " + LibFileName);
            }

            // marshal the function
            var func =
                (NativeWebPPictureInitInternal)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(NativeWebPPictureInitInternal));

            // return result
            return func(ref wpic, version);
        }

        /// <summary>
        /// Using libwebp library is the destination for BGRA data.
        /// </summary>
        /// <param name="wpic">The webp picture.</param>
        /// <param name="bgra">The webp image data.</param>
        /// <param name="stride">The stride.</param>
        /// <returns>
        /// 1 (success) or 0 (memory allocation failed).
        /// </returns>
        /// <exception cref="EncoderException">Can't get <WebPPictureImportBGRA> function from  + LibFileName</exception>
        static int WebPPictureImportBGRA(
            ref WebPPicture wpic,
            IntPtr bgra,
            int stride)
        {
            // get native func ptr
            var ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "WebPPictureImportBGRA");

            if (ptr == IntPtr.Zero)
            {
                throw new EncoderException("Can't get <WebPPictureImportBGRA> function from " + LibFileName);
            }

            // marshal the function
            var func =
                (NativeWebPPictureImportBGRA)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(NativeWebPPictureImportBGRA));

            // return result
            return func(ref wpic, bgra, stride);
        }

        /// <summary>
        /// Using libwebp library Extracts a view from 'src' picture into 'dst'.
        ///  The rectangle for the view is defined by the left-top corner pixel coordinates('left', 'top')
        ///  as well as the width and height of the region('width', 'height').
        ///  All the following attributes are pointers than to the original picture.
        ///  No memory allocation is involved in creating the view_picture object.
        ///  Note that the dst.fields(dst.y, dst.u etc.) are just mapped into the right position according to 'left'
        ///  and 'top'. src and dst can't be the same object since no ownership transfer occurs.
        /// </summary>
        /// <param name="wpic">The picture.</param>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="dst">The subimage.</param>
        /// <returns>
        /// 1 (success) or 0 (memory allocation failed).
        /// </returns>
        /// <exception cref="EncoderException">Can't get <WebPPictureView> function from  + LibFileName</exception>
        static int WebPPictureView(ref WebPPicture wpic, int left, int top, int width,
            int height, ref WebPPicture dst)
        {
            // get native func ptr
            var ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "WebPPictureView");

            if (ptr == IntPtr.Zero)
            {
                throw new EncoderException("Can't get <WebPPictureView> function from " + LibFileName);
            }

            // marshal the function
            var func =
                (NativeWebPPictureView)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(NativeWebPPictureView));

            // return result
            return func(ref wpic, left, top, width, height, ref dst);
        }

        /// <summary>
        /// Using libwebp library Releases memory buffer.
        /// </summary>
        /// <param name="wpic">The wepp icture.</param>
        /// <exception cref="EncoderException">Can't get <WebPPictureFree> function from  + LibFileName</exception>
        static void WebPPictureFree(ref WebPPicture wpic)
        {
            // get native func ptr
            var ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "WebPPictureFree");

            if (ptr == IntPtr.Zero)
            {
                throw new EncoderException("Can't get <WebPPictureFree> function from " + LibFileName);
            }

            // marshal the function
            var func =
                (NativeWebPPictureFree)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(NativeWebPPictureFree));

            // The native function's return value is discarded.
            func(ref wpic);
        }

        /// <summary>
        /// Using libwebp library Encode webp data.
        /// </summary>
        /// <param name="bgra">The BGRA.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="quality_factor">The quality_factor.</param>
        /// <param name="output">The output.</param>
        /// <returns>
        /// Number of bytes.
        /// </returns>
        /// <exception cref="EncoderException">
        /// Can't get <WebPEncodeBGRA> function from  + LibFileName
        /// </exception>
        static int WebPEncodeBGRA(IntPtr bgra, int width, int height, int stride, float quality_factor, out IntPtr output)
        {
            var ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "WebPEncodeBGRA");

            if (ptr == IntPtr.Zero)
            {
                throw new EncoderException("Can't get <WebPEncodeBGRA> function from " + LibFileName);
            }

            // marshal the function
            var func =
                (NativeWebPEncodeBGRA)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(NativeWebPEncodeBGRA));
            // On success output points to a buffer allocated by libwebp, which the caller releases
            // with WebPFree.
            return func(bgra, width, height, stride, quality_factor, out output);
        }

        /// <summary>
        /// Using libwebp library this function frees the memory buffer.
        /// </summary>
        /// <param name="p">The ptr to memory buffer.</param>
        /// <exception cref="EncoderException">Can't get <WebPFree> function from  + LibFileName</exception>
        static void WebPFree(IntPtr p)
        {
            var ptr = NativeLibraryManager.Api.GetProcAddress(libPtr, "WebPFree");

            if (ptr == IntPtr.Zero)
            {
                throw new EncoderException("Can't get <WebPFree> function from " + LibFileName);
            }

            // marshal the function
            var func =
                (NativeWebPFree)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(NativeWebPFree));
            func(p);
        }
    }
}
