using VeltaLio.Tools.RemoteControl.BearerMessages;
using System;

namespace VeltaLio.Device.Tools.Encoders
{
    /// <summary>
    /// Tracks sent frames and their acknowledgements to derive round-trip time and achieved bitrate
    /// for streaming metrics.
    /// </summary>
    public interface IStreamingMeasurements
    {
        /// <summary>
        /// Computes and fires a <see cref="StreamingMetrics"/> event.
        /// </summary>
        event Action<StreamingMetrics> MetricsReady;

        /// <summary>
        /// Fires every time a frame is sent.
        /// </summary>
        event Action<(DateTime, long)> FrameSent;

        /// <summary>
        /// Fires every time an acknowledge is received.
        /// </summary>
        event Action<(long total_frame_size, TimeSpan rtt)> AckReceived;

        /// <summary>
        /// Fires every time it starts.
        /// </summary>
        event Action Started;

        /// <summary>
        /// Fires every time it stops.
        /// </summary>
        event Action Stopped;

        /// <summary>
        /// Window size when averaging AckReceived.
        /// </summary>
        int WindowSizeInFrames { get; }

        /// <summary>
        /// With ackRequired false the frame is not expected to be acknowledged.
        /// </summary>
        void NotifyFrameSent(DateTime timestamp, long frameSize, bool ackRequired = true);

        /// <summary>
        /// The originalTimestamp identifies which sent frame is being acknowledged; RTT is
        /// ackTimestamp minus that value.
        /// </summary>
        void NotifyAckReceived(DateTime originalTimestamp, DateTime ackTimestamp);

        TimeSpan AverageRtt();

        TimeSpan WeightedAverageRtt();

        double MeasuredBitrate();

        /// <summary>
        /// Number of frames sent with an acknowledgement expected that have not been acknowledged
        /// yet.
        /// </summary>
        int PendingFrames();

        /// <summary>
        /// Informs if there is enough data to make a reliable reading.
        /// </summary>
        bool HasEnoughData { get; }

        /// <summary>
        /// Call Start before sending frames and Stop when streaming ends; Release comes last.
        /// </summary>
        void Start();

        void Stop();

        /// <summary>
        /// Release resources. It has to be called afterwards.
        /// </summary>
        void Release();
    }
}
