using System;
using System.Collections.Generic;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Represents the image processing of captured frames.
    /// </summary>
    public interface IImaging : ICodecSupport, IDisposable
    {
        /// <summary>
        /// Encodes the given segments of a frame.
        /// </summary>
        Result Encode(BitmapEncoderOptions encoderOptions, Frame frame, IEnumerable<Segment> segments, out IEnumerable<Segment> encodedSegments);

        /// <summary>
        /// Gets if the implementation supports scaling.
        /// </summary>
        bool IsScalingSupported { get; }

        /// <summary>
        /// Gets if the instance has been disposed.
        /// </summary>
        bool IsDisposed { get; }
    }
}
