using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using VeltaLio.Device.Tools;
using VeltaLio.Diagnostics;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// GDI screen capture through System.Drawing (BitBlt from the screen into a 32-bit BGRA
    /// bitmap). Screens are indexed in the order the system lists them; each call must run on the
    /// desktop thread.
    /// </summary>
    public static class GdiScreenCapture
    {
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Bounds and device name of every screen.
        /// </summary>
        public static List<(Rect, string)> GetAllScreenInfo()
        {
            return Screen.AllScreens
                .Select(s => (new Rect { Left = s.Bounds.Left, Top = s.Bounds.Top, Right = s.Bounds.Right, Bottom = s.Bounds.Bottom }, s.DeviceName))
                .ToList();
        }

        /// <summary>
        /// Captures screen <paramref name="output"/> as BGRA rows (4 bytes per pixel) into the
        /// buffer, at most <paramref name="bufferSize"/> bytes; rawImage gets the same bytes for
        /// change detection. Returns false when the screen does not exist or cannot be captured.
        /// </summary>
        public static bool CaptureScreen(int output, IntPtr buffer, int bufferSize, bool useGrayscale, out byte[] rawImage)
        {
            rawImage = null;
            try
            {
                var screens = Screen.AllScreens;
                if (output < 0 || output >= screens.Length || buffer == IntPtr.Zero)
                    return false;

                using (var bitmap = Capture(screens[output].Bounds))
                {
                    rawImage = ToBgra(bitmap);
                }

                if (useGrayscale)
                {
                    for (int i = 0; i + 3 < rawImage.Length; i += 4)
                    {
                        // ITU-R BT.601 luma, written to blue, green and red.
                        byte y = (byte)((rawImage[i] * 29 + rawImage[i + 1] * 150 + rawImage[i + 2] * 77) >> 8);
                        rawImage[i] = rawImage[i + 1] = rawImage[i + 2] = y;
                    }
                }

                Marshal.Copy(rawImage, 0, buffer, Math.Min(bufferSize, rawImage.Length));
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(GdiScreenCapture), nameof(CaptureScreen), ex);
                return false;
            }
        }

        /// <summary>
        /// One JPEG thumbnail per screen, <paramref name="thumbnailWidth"/> pixels wide, at the
        /// given JPEG quality (0-100), with an MD5 hash of the thumbnail.
        /// </summary>
        public static List<ScreenPreview> CaptureAllScreens(int thumbnailWidth, long quality)
        {
            var previews = new List<ScreenPreview>();
            var jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                using (var bitmap = Capture(screens[i].Bounds))
                using (var thumbnail = new Bitmap(bitmap, thumbnailWidth, GetScaledHeight(i, thumbnailWidth)))
                using (var stream = new MemoryStream())
                using (var parameters = new EncoderParameters(1))
                using (var md5 = MD5.Create())
                {
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                    thumbnail.Save(stream, jpeg, parameters);
                    var bytes = stream.ToArray();
                    previews.Add(new ScreenPreview { Id = i, Thumbnail = bytes, Hash = md5.ComputeHash(bytes) });
                }
            }
            return previews;
        }

        /// <summary>
        /// Height of screen <paramref name="index"/> scaled to <paramref name="width"/>, keeping its
        /// aspect ratio.
        /// </summary>
        public static int GetScaledHeight(int index, int width)
        {
            var bounds = Screen.AllScreens[index].Bounds;
            return (int)((long)bounds.Height * width / bounds.Width);
        }

        private static Bitmap Capture(Rectangle bounds)
        {
            var bitmap = new Bitmap(bounds.Width, bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size, CopyPixelOperation.SourceCopy);
            }
            return bitmap;
        }

        private static byte[] ToBgra(Bitmap bitmap)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                int rowBytes = bitmap.Width * 4;
                var bytes = new byte[rowBytes * bitmap.Height];
                for (int y = 0; y < bitmap.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * rowBytes, rowBytes);
                return bytes;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
