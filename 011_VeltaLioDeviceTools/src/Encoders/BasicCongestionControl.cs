using VeltaLio.Diagnostics;
using System;

namespace VeltaLio.Device.Tools.Encoders
{
    /// <summary>
    /// This class implements a basic congestion control algorithm  that allows you to control the
    /// recommended bitrate and frame interval based on the current measurements from a
    /// <see cref="StreamingMeasurements"/> instance or an instance that implments the
    /// <see cref="IStreamingMeasurements"/> interface.
    ///
    /// The algorithm has been designed to find a balance between the bitrate, frame interval, frame delay in the
    /// pipeline ( i.e. sent but pending frame acknowledgements), and the network latency. The algorithm takes these
    /// factors into account when recommending adjustments to the bitrate and frame interval.
    ///
    /// Frame delays and network latency measurements are used to determine if the network is congested. If the network
    /// is congested, the algorithm will reduce the bitrate and/or increase the frame interval to alleviate the congestion.
    /// If the network is not congested, the algorithm will increase the bitrate and/or decrease the frame interval.
    /// </summary>
    public class BasicCongestionControl : ICongestionControl
    {
        // Congestion control constants
        // These values are used to adjust the bitrate and frame interval when congestion is detected or
        // when the network is healthy and can handle more bandwidth and frame interval can be reduced.
        private const double BitrateIncreaseFactor = 1.3; // 30% increase in bitrate.

        private const double BitrateDecreaseFactor = 0.7; // 30% decrease in bitrate.
        private const double FrameIntervalIncreaseFactor = 1.4; // 40% lower frame rate.
        private const double FrameIntervalDecreaseFactor = 0.6; // 40% higher frame rate.

        // Threshold values to detect a high latency network and a low latency network. These values can be
        // adjusted (or made customizable) based on the network conditions and the application requirements.
        private const double HighLatencyThresholdMs = 500; // Higher than 500ms is considered high latency.

        private const double LowLatencyThresholdMs = 200; // Lower than 200ms is considered low latency.
        private const int HighPendingFrameCount = 5; // Higher than 5 pending frames is considered high congestion.

        // Private fields
        private readonly IStreamingMeasurements measurements; // Measurements from the StreamingMeasurements class.
        private int framesSinceLastAdjustment; // Number of frames since the last adjustment.

        public BasicCongestionControl(IStreamingMeasurements measurements)
        {
            this.measurements = measurements;
            this.measurements.Started += Measurements_Started;
            this.measurements.Stopped += Measurements_Stopped;
            this.measurements.FrameSent += Measurements_FrameSent;
        }

        /// <summary>
        /// Counts sent frames only; Started and Stopped reset it so a new session waits a full
        /// window before adjusting.
        /// </summary>
        private void Measurements_FrameSent((DateTime sentAt, long encodedFrameSize) obj)
        {
            framesSinceLastAdjustment += 1;
        }

        private void Measurements_Started()
        {
            framesSinceLastAdjustment = 0;
        }

        private void Measurements_Stopped()
        {
            framesSinceLastAdjustment = 0;
        }

        // Public methods

        // This method is called to get the recommended bitrate adjustment based on the current
        // measurements. The method returns the adjusted bitrate if there is a recommendation or the
        // current bitrate if there is no recommendation.
        // If there is not enough data to make a recommendation or the adjustment is not possible,
        // the method returns the current bitrate.
        // The method makes use of the latency, pending frames, and
        // measured bitrate to determine whether to increase, decrease or keep the bitrate the same.
        public double RecommendedBitrateBpsAdjustment(double currentBitrateBps, double minBitrateBps, double maxBitrateBps)
        {
            if (!CanAdjust)
            {
                return currentBitrateBps;
            }

            // Not enough data in the measurements to make a recommendation so return the current bitrate.
            if (!measurements.HasEnoughData)
            {
                return currentBitrateBps;
            }

            // Resets the counter so CanAdjust turns false and the next
            // adjustment waits for another full window of sent frames.
            framesSinceLastAdjustment = 0;
            var averageRtt = measurements.WeightedAverageRtt();
            var pendingFramesCount = measurements.PendingFrames();

            // High latency or high buffer congestion. Reduce the bitrate to avoid congestion.
            if (averageRtt.TotalMilliseconds > HighLatencyThresholdMs || pendingFramesCount > HighPendingFrameCount)
            {
                var bitrateReductionBps = currentBitrateBps * BitrateDecreaseFactor;

                // Ensure the bitrate reduction does not go below the minimum bitrate.
                return Math.Max(minBitrateBps, Math.Min(maxBitrateBps, bitrateReductionBps));
            }
            else if (averageRtt.TotalMilliseconds < LowLatencyThresholdMs && pendingFramesCount <= 2)
            {
                // Healthy network conditions. Consider increasing the bitrate.
                var bitrateIncreaseBps = currentBitrateBps * BitrateIncreaseFactor;

                // Make sure the bitrate increase does not exceed the maximum bitrate.
                return Math.Max(minBitrateBps, Math.Min(maxBitrateBps, bitrateIncreaseBps));
            }
            else
            {
                // No adjustment needed. Maintain current bitrate.
                // Ensure current bitrate is within bounds (sanity check)
                return Math.Max(minBitrateBps, Math.Min(maxBitrateBps, currentBitrateBps));
            }
        }

        /// <summary>
        /// Unlike the bitrate path this is not gated by CanAdjust and applies no bounds, so
        /// repeated calls can shrink or grow the interval without limit; with 100 ms the result is
        /// 140 ms or 60 ms.
        /// </summary>
        public double RecommendedFrameIntervalMs(double currentFrameIntervalMs)
        {
            // If there is enough data in the measurements to make a recommendation,
            // rely upon the RTT to a degree to make a recommendation.
            var pendingFramesCount = measurements.PendingFrames();
            if (measurements.HasEnoughData)
            {
                // Uses the plain average here, while the bitrate path uses the weighted average.
                var averageRtt = measurements.AverageRtt();
                if (averageRtt.TotalMilliseconds > HighLatencyThresholdMs || pendingFramesCount > HighPendingFrameCount)
                {
                    return currentFrameIntervalMs * FrameIntervalIncreaseFactor;  // 40% longer frame time
                }
                else if (averageRtt.TotalMilliseconds < LowLatencyThresholdMs && pendingFramesCount == 0)
                {
                    return currentFrameIntervalMs * FrameIntervalDecreaseFactor;  // 40% shorter frame time
                }
                else
                {
                    return currentFrameIntervalMs;  // No adjustment
                }
            }

            // If there is not enough data in the measurements to make a recommendation,
            // rely upon the pending frames and limits to make a recommendation.
            else
            {
                if (pendingFramesCount > HighPendingFrameCount)
                {
                    return currentFrameIntervalMs * FrameIntervalIncreaseFactor;  // 40% longer frame time
                }
                else if (pendingFramesCount <= 1)
                {
                    return currentFrameIntervalMs * FrameIntervalDecreaseFactor;  // 40% shorter frame time
                }
                else
                {
                    return currentFrameIntervalMs;  // No adjustment
                }
            }
        }

        /// <summary>
        /// Adjustments are rate limited to once per window: with a window of 30 frames, at least 30
        /// frames must be sent after start or after the last adjustment.
        /// </summary>
        public bool CanAdjust => framesSinceLastAdjustment >= measurements.WindowSizeInFrames;
    }
}
