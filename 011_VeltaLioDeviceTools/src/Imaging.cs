using VeltaLio.Device.Tools.Encoders;
using VeltaLio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CodecParameters = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecParameters;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Encodes captured frames as PNG through System.Drawing, scaled by the encoder options'
    /// scale factor. The codec parameters are kept per display, so the console's overrides stay.
    /// </summary>
    internal class Imaging : IImaging
    {
        private readonly Dictionary<int, List<CodecParameters>> parameters = new Dictionary<int, List<CodecParameters>>();

        public bool IsScalingSupported => true;

        public bool IsDisposed { get; private set; }

        public Result GetSupportedEncodings(IDisplayDevice activeDisplay, out IEnumerable<ImageEncoding> encodings)
        {
            encodings = new[] { ImageEncoding.Png };
            return Result.Ok;
        }

        public Result GetSupportedEncodingsParameters(IDisplayDevice activeDisplay, out List<CodecParameters> supportedEncodingsParameters)
        {
            supportedEncodingsParameters = GetParameters(activeDisplay);
            return Result.Ok;
        }

        public Result OverrideDefaultEncodingsParameters(IDisplayDevice activeDisplay, List<CodecParameters> newEncodingsParameters)
        {
            CodecParametersUtils.MergeEncodingsParameters(GetParameters(activeDisplay), newEncodingsParameters);
            return Result.Ok;
        }

        /// <summary>
        /// PNG is lossless, so there is no bitrate to follow.
        /// </summary>
        public Result UpdateBitrate(int bitrate)
        {
            return Result.Ok;
        }

        /// <summary>
        /// Each segment is cut from the frame, scaled and encoded on its own; its encoded bounds
        /// are the scaled size.
        /// </summary>
        public Result Encode(BitmapEncoderOptions encoderOptions, Frame frame, IEnumerable<Segment> segments, out IEnumerable<Segment> encodedSegments)
        {
            var encoded = new List<Segment>();
            encodedSegments = encoded;
            if (encoderOptions.Encoding != ImageEncoding.Png || frame.IsEmpty || !frame.GetAddressOfBuffer(out IntPtr buffer))
            {
                return Result.Error;
            }

            try
            {
                frame.EncodedSize = 0;
                using (var source = new Bitmap(frame.Width, frame.Height, frame.Stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, buffer))
                {
                    foreach (var segment in segments)
                    {
                        var scale = encoderOptions.ScaleFactor > 0 && encoderOptions.ScaleFactor < 1 ? encoderOptions.ScaleFactor : 1;
                        var size = new Size(Math.Max(1, (int)(segment.Bounds.Width * scale)), Math.Max(1, (int)(segment.Bounds.Height * scale)));
                        using (var bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
                        using (var stream = new MemoryStream())
                        {
                            using (var graphics = Graphics.FromImage(bitmap))
                            {
                                graphics.DrawImage(source, new Rectangle(Point.Empty, size), segment.Bounds, GraphicsUnit.Pixel);
                            }
                            if (frame.BitmapOrientation == BitmapOrientation.BottomUp)
                            {
                                bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
                            }
                            if (frame.PixelFormat == PixelFormat.Rgba8)
                            {
                                SwapRedAndBlue(bitmap);
                            }
                            bitmap.Save(stream, ImageFormat.Png);
                            var bytes = stream.ToArray();
                            frame.EncodedSize += bytes.Length;
                            encoded.Add(new Segment { Bounds = new Rectangle(Point.Empty, size), Encoding = ImageEncoding.Png, EncodedBuffer = bytes });
                        }
                    }
                }
                return Result.Ok;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(Imaging), nameof(Encode), ex);
                return Result.Error;
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// Defaults for a display seen the first time.
        /// </summary>
        private List<CodecParameters> GetParameters(IDisplayDevice display)
        {
            lock (parameters)
            {
                if (!parameters.TryGetValue(display.Id, out var list))
                {
                    list = new List<CodecParameters> { CodecParametersUtils.GetDefaultCodecParameters(display, ImageEncoding.Png, false) };
                    parameters[display.Id] = list;
                }
                return list;
            }
        }

        private static void SwapRedAndBlue(Bitmap bitmap)
        {
            var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            try
            {
                var bytes = new byte[data.Stride * data.Height];
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                for (int i = 0; i + 2 < bytes.Length; i += 4)
                {
                    var red = bytes[i];
                    bytes[i] = bytes[i + 2];
                    bytes[i + 2] = red;
                }
                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
