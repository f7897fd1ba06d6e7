using VeltaLio.Tools.RemoteControl.BearerMessages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VeltaLio.Device.Tools.Encoders
{
    /// <summary>
    /// Keeps the frames sent and not yet acknowledged, and the last window of acknowledged frames,
    /// from which it works out round-trip times and the bitrate that got through.
    /// </summary>
    public class StreamingMeasurements : IStreamingMeasurements
    {
        private readonly object measurementsLock = new object();
        private readonly Dictionary<DateTime, long> pending = new Dictionary<DateTime, long>();
        private readonly Queue<(DateTime sentAt, DateTime ackedAt, long size)> acked = new Queue<(DateTime, DateTime, long)>();
        private int acksSinceMetrics;

        public StreamingMeasurements(int windowSizeInFrames = 30)
        {
            WindowSizeInFrames = windowSizeInFrames;
        }

        public event Action<StreamingMetrics> MetricsReady;
        public event Action<(DateTime, long)> FrameSent;
        public event Action<(long total_frame_size, TimeSpan rtt)> AckReceived;
        public event Action Started;
        public event Action Stopped;

        public int WindowSizeInFrames { get; }

        public bool HasEnoughData
        {
            get
            {
                lock (measurementsLock)
                {
                    return acked.Count >= WindowSizeInFrames;
                }
            }
        }

        public void NotifyFrameSent(DateTime timestamp, long frameSize, bool ackRequired = true)
        {
            if (ackRequired)
            {
                lock (measurementsLock)
                {
                    pending[timestamp] = frameSize;
                }
            }
            FrameSent?.Invoke((timestamp, frameSize));
        }

        /// <summary>
        /// An acknowledgement of a frame that is not pending (already acknowledged, or sent before
        /// Start) is ignored. Every window of acknowledgements fires MetricsReady.
        /// </summary>
        public void NotifyAckReceived(DateTime originalTimestamp, DateTime ackTimestamp)
        {
            long size;
            StreamingMetrics metrics = null;
            lock (measurementsLock)
            {
                if (!pending.TryGetValue(originalTimestamp, out size))
                {
                    return;
                }
                pending.Remove(originalTimestamp);
                acked.Enqueue((originalTimestamp, ackTimestamp, size));
                while (acked.Count > WindowSizeInFrames)
                {
                    acked.Dequeue();
                }

                if (++acksSinceMetrics >= WindowSizeInFrames)
                {
                    acksSinceMetrics = 0;
                    var span = acked.Max(a => a.ackedAt) - acked.Min(a => a.sentAt);
                    var fps = span.TotalSeconds > 0 ? acked.Count / span.TotalSeconds : 0;
                    metrics = (StreamingMetrics)StreamingMetrics.Create((uint)(MeasuredBitrateLocked() / 1000), (uint)AverageRttLocked().TotalMilliseconds, (ushort)fps);
                }
            }

            AckReceived?.Invoke((size, ackTimestamp - originalTimestamp));
            if (metrics != null)
            {
                MetricsReady?.Invoke(metrics);
            }
        }

        public TimeSpan AverageRtt()
        {
            lock (measurementsLock)
            {
                return AverageRttLocked();
            }
        }

        /// <summary>
        /// The i-th oldest acknowledgement of the window weighs i, so recent round trips count
        /// most.
        /// </summary>
        public TimeSpan WeightedAverageRtt()
        {
            lock (measurementsLock)
            {
                double weighted = 0, weights = 0, weight = 0;
                foreach (var a in acked)
                {
                    weight++;
                    weighted += (a.ackedAt - a.sentAt).TotalMilliseconds * weight;
                    weights += weight;
                }
                return weights == 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(weighted / weights);
            }
        }

        /// <summary>
        /// Bits per second acknowledged over the window, from the first send to the last
        /// acknowledgement.
        /// </summary>
        public double MeasuredBitrate()
        {
            lock (measurementsLock)
            {
                return MeasuredBitrateLocked();
            }
        }

        public int PendingFrames()
        {
            lock (measurementsLock)
            {
                return pending.Count;
            }
        }

        public void Start()
        {
            Clear();
            Started?.Invoke();
        }

        public void Stop()
        {
            Clear();
            Stopped?.Invoke();
        }

        public void Release()
        {
            Clear();
            MetricsReady = null;
            FrameSent = null;
            AckReceived = null;
            Started = null;
            Stopped = null;
        }

        private TimeSpan AverageRttLocked()
        {
            return acked.Count == 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(acked.Average(a => (a.ackedAt - a.sentAt).TotalMilliseconds));
        }

        private double MeasuredBitrateLocked()
        {
            if (acked.Count == 0)
            {
                return 0;
            }
            var seconds = (acked.Max(a => a.ackedAt) - acked.Min(a => a.sentAt)).TotalSeconds;
            return seconds > 0 ? acked.Sum(a => a.size) * 8 / seconds : 0;
        }

        private void Clear()
        {
            lock (measurementsLock)
            {
                pending.Clear();
                acked.Clear();
                acksSinceMetrics = 0;
            }
        }
    }
}
