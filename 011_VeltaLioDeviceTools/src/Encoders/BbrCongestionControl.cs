using VeltaLio.Diagnostics;
using System;

namespace VeltaLio.Device.Tools.Encoders
{
    /// <summary>
    /// This class implements the BBR congestion control algorithm that allows you to control the
    /// recommended bitrate and frame interval based on the current measurements from a
    /// <see cref="StreamingMeasurements"/> instance or an instance that implments the
    /// <see cref="IStreamingMeasurements"/> interface.
    /// </summary>
    public class BbrCongestionControl : ICongestionControl
    {
        public enum Mode
        {
            Startup,  // Mode 1: Exponential probing for bandwidth.
            Drain,    // Mode 2: Backing off to remove excess queue.
            ProbeBw,  // Mode 3: Probing for more bandwidth by pulsing.
            ProbeRtt  // Mode 4: Probing to ensure we still know about RTT.
        }

        public const double RTT_PROBE_INTERVAL_MS = 60000; // The minimum time to probe the RTT in milliseconds.
        public const double RTT_PROBE_TIME_MS = 6000; // The time to probe the RTT in milliseconds.

        private readonly IStreamingMeasurements measurements;
        private readonly int checkPendingFrameCount;
        private readonly double rttProbeIntervalMs;
        private readonly double rttProbeTimeMs;
        /// <summary>
        /// ProbeBw gain cycle: one step at 125% of max bandwidth, one at 75% to drain the queue it
        /// built, then six at 100%.
        /// </summary>
        private readonly double[] Gains = new double[] { 1.25, 0.75, 1, 1, 1, 1, 1, 1 };

        private int probeCycle;
        private TimeSpan freezeMinRtt;
        private TimeSpan minRtt;

        // Holds the previous check of the pending frames count. If the current pending frame count is
        // greater than the previous pending frame count, then the increasing pending frames counter is incremented.
        private int? lastCheckedPendingFrames;

        // Pending frames increasing is count of how many times the pending frames counter has been
        // incremented. If the counter exceeds the checkRttCount (i.e. there are no rtt reduction seen),
        // then the bitrate will be reduced to allow for faster RTT.
        private int increasingPendingFramesCounter;

        /// <summary>
        /// Marks when ProbeBw or ProbeRtt was entered; the exit checks measure elapsed time from
        /// it.
        /// </summary>
        private DateTime lastRttTimestamp; // The last time the RTT was probed.
        private double freezeMaxBandwidthBps;
        private long inflightData;
        private int framesSinceLastAdjustment;

        /// <summary>
        /// Constructor for the BbrCongestionControl class to enable you to provide
        /// the measurements to use for the BBR congestion control algorithm.
        /// In addition, you can also provide the checkRttCount,
        /// rttProbeIntervalMs, and rttProbeTimeMs values to control the BBR algorithm.
        /// </summary>
        /// <param name="measurements">The measurements to use for the BBR congestion control.</param>
        /// <param name="checkRttCount">The number of times to check the RTT to determine if it is increasing.</param>
        /// <param name="rttProbeIntervalMs">The interval to probe the RTT in milliseconds.</param>
        /// <param name="rttProbeTimeMs">The time to probe the RTT in milliseconds.</param>
        public BbrCongestionControl(IStreamingMeasurements measurements,
            int checkRttCount = 4,
            double rttProbeIntervalMs = RTT_PROBE_INTERVAL_MS,
            double rttProbeTimeMs = RTT_PROBE_TIME_MS)
        {
            this.measurements = measurements;

            this.checkPendingFrameCount = checkRttCount;
            this.rttProbeIntervalMs = rttProbeIntervalMs;
            this.rttProbeTimeMs = rttProbeTimeMs;

            // Reset runs only on Started and Stopped, so mode and minRtt are meaningful only after
            // Started has fired.
            this.measurements.Started += () => { Reset(); };
            this.measurements.Stopped += () => { Reset(); };
            this.measurements.FrameSent += Measurements_FrameSent;
            this.measurements.AckReceived += Measurements_AckReceived;
        }

        /// <summary>
        /// Puts the algorithm back into Startup; minRtt starts at MaxValue so the first positive
        /// RTT sample replaces it.
        /// </summary>
        private void Reset()
        {
            CurrentMode = Mode.Startup;
            probeCycle = 0;
            MaxBandwidthBps = 0;
            minRtt = TimeSpan.MaxValue;
            lastCheckedPendingFrames = null;
            increasingPendingFramesCounter = 0;
            lastRttTimestamp = DateTime.MinValue;
            inflightData = 0;
            framesSinceLastAdjustment = 0;
        }

        /// <summary>
        /// Gets the current BBR mode: Startup, Drain, ProbeBw or ProbeRtt
        /// </summary>
        public Mode CurrentMode { get; private set; }

        /// <summary>
        /// Gets the maximum bandwidth that was probed.
        /// </summary>
        public double MaxBandwidthBps { get; private set; }


        // Update new inflight data when a frame is sent.
        internal void Measurements_FrameSent((DateTime sentAt, long encodedFrameSize) obj)
        {
            // Grows by each frame size and shrinks by acked bytes, giving bytes sent but not yet
            // acknowledged.
            inflightData += obj.encodedFrameSize;
            this.framesSinceLastAdjustment++;
        }

        // Update the inflight data when an ACK is received.
        internal void Measurements_AckReceived((long ackedBytes, TimeSpan rtt) ackData)
        {
            inflightData -= ackData.ackedBytes;

            // Zero or negative RTT samples are skipped, which also avoids dividing by zero below.
            if (ackData.rtt.TotalSeconds > 0)
            {
                // Update the minimum RTT if the current RTT is lower.
                if (ackData.rtt < minRtt)
                {
                    minRtt = ackData.rtt;
                }

                // Calculate the new bandwidth and update the maximum bandwidth if the new bandwidth is higher.
                double newBandwidthBps = (ackData.ackedBytes * 8) / ackData.rtt.TotalSeconds;

                if (newBandwidthBps > MaxBandwidthBps)
                {
                    MaxBandwidthBps = newBandwidthBps;
                }
            }
        }

        /// <summary>
        /// Determines whether the recent pending frames are increasing
        /// over the specified checkRttCount in this class.
        ///
        /// Basic function is to count the number of times the pending
        /// frames are compared to the last check. If the number of times
        /// the pending frames are increasing is greater than the checkRttCount, then
        /// it indicates that more frames are being sent than ACKed by the client
        /// indicating possible congestion.
        /// </summary>
        /// <returns>True if the pending frames are increasing, false otherwise.</returns>
        public bool AreRecentPendingFramesIncreasing()
        {
            if (!measurements.HasEnoughData)
            {
                return false;
            }

            // The counter resets on any non-increase, so only consecutive increases count; with
            // the default of 4 this needs five rising samples in a row.
            int currentPendingFrames = measurements.PendingFrames();

            if (lastCheckedPendingFrames.HasValue)
            {
                if (currentPendingFrames > lastCheckedPendingFrames.Value)
                {
                    increasingPendingFramesCounter++;
                }
                else
                {
                    increasingPendingFramesCounter = 0;
                }
            }

            lastCheckedPendingFrames = currentPendingFrames;

            return increasingPendingFramesCounter >= checkPendingFrameCount;
        }

        /// <summary>
        /// The core recommendation method that is called to get the recommended bitrate adjustment.
        /// This method determines the current BBR mode and make adjustments to the bitrate based on the
        /// current measurements and calls the appropriate private method within this class.
        /// </summary>
        /// <param name="currentBitrateBps">The current bitrate in bits per second.</param>
        /// <param name="minBitrateBps">The minimum allowed bitrate in bits per second.</param>
        /// <param name="maxBitrateBps">The maximum allowed bitrate in bits per second.</param>
        /// <returns>The recommended bitrate adjustment in bits per second.</returns>
        public double RecommendedBitrateBpsAdjustment(double currentBitrateBps, double minBitrateBps, double maxBitrateBps)
        {
            if (!CanAdjust())
            {
                return currentBitrateBps;
            }

            // Not enough data in the measurements to make a recommendation so return the current bitrate.
            if (!measurements.HasEnoughData)
            {
                return currentBitrateBps;
            }

            // Brings the counter back below the window size so the next adjustment waits for
            // another window of frames.
            framesSinceLastAdjustment %= measurements.WindowSizeInFrames;

            // Ensure that the MaxBandwidthBps is not greater than the maximum bitrate.
            MaxBandwidthBps = Math.Min(maxBitrateBps, MaxBandwidthBps);

            double recommendedAdjustmentBps;
            // Each handler may switch CurrentMode, and the new mode takes effect at the next
            // allowed adjustment.
            switch (CurrentMode)
            {
                case Mode.Startup:
                    recommendedAdjustmentBps = HandleStartupMode(currentBitrateBps);
                    break;

                case Mode.Drain:
                    recommendedAdjustmentBps = HandleDrainMode(currentBitrateBps);
                    break;

                case Mode.ProbeBw:
                    recommendedAdjustmentBps = HandleProbeBwMode();
                    break;

                case Mode.ProbeRtt:
                    recommendedAdjustmentBps = HandleProbeRttMode(minBitrateBps);
                    break;

                default:
                    throw new InvalidOperationException("Invalid BBR mode.");
            }

            Logger.LogVerbose(nameof(RecommendedBitrateBpsAdjustment), nameof(RecommendedBitrateBpsAdjustment), $"currentMode: {CurrentMode} adjustedBitrate: {(int)(recommendedAdjustmentBps)}");
            // Ensure that the recommended bitrate is within the allowed range.
            return Math.Max(minBitrateBps, Math.Min(maxBitrateBps, recommendedAdjustmentBps));
        }

        // Handles the Startup mode in the BBR algorithm checking for when to exit the startup mode.
        private double HandleStartupMode(double currentBitrateBps)
        {
            double recommendedAdjustmentBps;
            // Calculate the adjusted bitrate based on the current bitrate and the ideal gain.
            if (currentBitrateBps < MaxBandwidthBps)
            {
                recommendedAdjustmentBps = currentBitrateBps * Gains[0];
            }
            else
            {
                recommendedAdjustmentBps = currentBitrateBps;
            }

            // Check if we should exit the Startup mode.
            int currentPendingFramesCount = measurements.PendingFrames();
            if (ExitStartup(currentPendingFramesCount))
            {
                CurrentMode = Mode.Drain;  // Transition to Drain mode.
            }

            return recommendedAdjustmentBps;
        }

        // Handles the Drain mode in the BBR algorithm checking for when to exit the drain mode.
        private double HandleDrainMode(double currentBitrateBps)
        {
            // Drain lowers the rate 5% per adjustment until the queue empties, e.g. 1000 bps
            // becomes 950 bps.
            double recommendedAdjustmentBps = currentBitrateBps * 0.95;  // 5% decrease
            double measuredBitrateBps = measurements.MeasuredBitrate();

            int pendingFrameCount = measurements.PendingFrames();
            if (ExitDrain(pendingFrameCount, measuredBitrateBps))
            {
                // Starts the ProbeBw timer so ProbeRtt is entered only after the probe interval
                // has elapsed.
                lastRttTimestamp = DateTime.UtcNow;
                probeCycle = 0;  // Reset the probe cycle
                CurrentMode = Mode.ProbeBw;  // Transition to ProbeBw mode.
            }

            return recommendedAdjustmentBps;
        }

        // Handles the ProbeBw mode in the BBR algorithm checking for when to exit the probe bandwidth mode.
        private double HandleProbeBwMode()
        {
            // Rate comes from the probed bandwidth, not the current bitrate, and steps through the
            // gain cycle one entry per adjustment.
            double recommendedAdjustmentBps = MaxBandwidthBps * Gains[probeCycle];
            probeCycle = (probeCycle + 1) % Gains.Length;

            if (ExitProbeBw())
            {
                // Saves the current estimates and clears them so ProbeRtt gathers fresh samples;
                // the saved values are restored on exit.
                freezeMinRtt = minRtt;
                minRtt = TimeSpan.MaxValue;
                freezeMaxBandwidthBps = MaxBandwidthBps;
                MaxBandwidthBps = 0;
                lastRttTimestamp = DateTime.UtcNow;
                probeCycle = 0;  // Reset the probe cycle
                CurrentMode = Mode.ProbeRtt;  // Transition to ProbeRtt mode.
            }

            return recommendedAdjustmentBps;
        }

        // Handles the ProbeRtt mode in the BBR algorithm checking for when to exit the probe RTT mode.
        private double HandleProbeRttMode(double minBitrateBps)
        {
            // During ProbeRtt the rate is held at 75% of the saved bandwidth, but never below the
            // minimum bitrate.
            double recommendedAdjustmentBps = Math.Max(minBitrateBps, freezeMaxBandwidthBps * 0.75);

            if (ExitProbeRtt())
            {
                // Restore the frozen values where they are better than the fresh samples.
                if (minRtt > freezeMinRtt)
                {
                    minRtt = freezeMinRtt;
                }

                if (MaxBandwidthBps < freezeMaxBandwidthBps)
                {
                    MaxBandwidthBps = freezeMaxBandwidthBps;
                }

                lastRttTimestamp = DateTime.UtcNow;
                freezeMinRtt = TimeSpan.MaxValue;
                freezeMaxBandwidthBps = 0;
                CurrentMode = Mode.ProbeBw;
            }

            return recommendedAdjustmentBps;
        }

        // Check whether to exit the startup phase of the BBR
        private bool ExitStartup(int pendingFramesCount)
        {
            // Startup ends at five pending frames, or when pending frames keep rising.
            return pendingFramesCount >= 5 || AreRecentPendingFramesIncreasing();
        }

        // Check whether to exit the drain phase of the BBR
        private bool ExitDrain(int pendingFramesCount, double measuredBitrate)
        {
            // Converts inflight bytes to bits to compare with bitrate times minimum RTT; with
            // 1,000,000 bps and 0.05 s, drain ends below 50,000 bits in flight.
            double currentInFlight = inflightData * 8;
            double currentMinRttSeconds = minRtt.TotalSeconds;
            // If minRtt is still MaxValue the product is huge, so the byte test passes; one
            // pending frame or none also ends drain.
            return pendingFramesCount <= 1 || currentInFlight < measuredBitrate * currentMinRttSeconds;
        }

        // Check whether to exit the probing bandwidth phase of the BBR
        private bool ExitProbeBw()
        {
            // With the defaults, ProbeBw lasts about 60 s before ProbeRtt, and ProbeRtt lasts
            // about 6 s.
            return (DateTime.UtcNow - lastRttTimestamp).TotalMilliseconds > rttProbeIntervalMs;
        }

        // Check whether to exit the probing RTT phase of the BBR
        private bool ExitProbeRtt()
        {
            return (DateTime.UtcNow - lastRttTimestamp).TotalMilliseconds > rttProbeTimeMs;
        }

        /// <summary>
        /// As a basic starting point for the BBR congestion control, the recommended
        /// frame interval is not adjusted based on the current measurements but it can
        /// be changed here to reflect the needs of your application logic including
        /// changing the adjustment algorithms or dynamic configuration based on the
        /// network conditions.
        /// </summary>
        /// <param name="currentFrameIntervalMs">The current frame interval in milliseconds.</param>
        /// <returns>The recommended frame interval in milliseconds.</returns>
        public double RecommendedFrameIntervalMs(double currentFrameIntervalMs)
        {
            return currentFrameIntervalMs;
        }

        /// <summary>
        /// Whether or not it is possible to adjust the bitrate recommendations
        /// or not based on the current measurements.
        /// </summary>
        /// <returns>true if adjustment is possible</returns>
        public bool CanAdjust()
        {
            // True once a full window of frames has been sent since start or the last adjustment.
            return this.framesSinceLastAdjustment >= measurements.WindowSizeInFrames;
        }
    }
}
