/*
 * Keeps one shared set of streaming counters: frames are counted by AddFrame and
 * latency/throughput samples are summed by AddMetric, all under one lock. A timer calls
 * SendMetrics every 5000 ms, which turns the sums into per-frame averages and a frames-per-second
 * figure, clears the counters and sends a StreamingMetrics message through the RemoteControl given
 * to Start. Start must run before any report is produced; Stop pauses the timer and Dispose
 * releases it.
 */
using System;
using System.Threading;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.RemoteControl;
using VeltaLio.Tools.RemoteControl.BearerMessages;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Streaming Metrics Sampler.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal class StreamingMetricsSampler : IDisposable
    {
        /// <summary>
        /// The latency sum.
        /// </summary>
        private long latencySum;

        /// <summary>
        /// The throughput sum.
        /// </summary>
        private long throughputSum;

        /// <summary>
        /// The frames.
        /// </summary>
        private int frames;

        /// <summary>
        /// The tachometer.
        /// </summary>
        private Timer tachoMeter;

        /// <summary>
        /// The locker.
        /// </summary>
        private readonly object samplerLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamingMetricsSampler"/> class.
        /// </summary>
        private StreamingMetricsSampler()
        {
        }

        /// <summary>
        /// The streaming metrics sampler instance.
        /// </summary>
        private static readonly StreamingMetricsSampler instance = new StreamingMetricsSampler();

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static StreamingMetricsSampler Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Starts the specified meter rate.
        /// </summary>
        /// <param name="remoteControl">The remote control.</param>
        public void Start(RemoteControl remoteControl)
        {
            // The timer is created disabled, with the RemoteControl as its callback state, so
            // SendMetrics receives it on every tick.
            this.tachoMeter = new Timer(this.SendMetrics, remoteControl, Timeout.Infinite, Timeout.Infinite);
            // Fires once at once and then every 5000 ms; the fps divisor of 5 in SendMetrics
            // relies on this 5-second period.
            this.tachoMeter.Change(0, 5000);
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // Only pauses the timer; it is kept, so Dispose is still needed to release it.
            this.tachoMeter?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Adds the frame.
        /// </summary>
        /// <param name="streamer">The screen streamer.</param>
        public void AddFrame(ScreenStreamer streamer)
        {
            lock (this.samplerLock)
            {
                Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(AddFrame), $"Adding Frame: {this.frames + 1}");
                // The frame count is the divisor for both averages, so frames without a matching
                // AddMetric call lower the reported latency and throughput.
                this.frames++;
            }
        }

        /// <summary>
        /// Adds the metric.
        /// </summary>
        /// <param name="latency">The latency.</param>
        /// <param name="throughput">The throughput.</param>
        public void AddMetric(int latency, int throughput)
        {
            Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(AddMetric), $"Adding metric: Latency: {latency}, Throughput: {throughput} Kbps");

            lock (this.samplerLock)
            {
                // Normal path: the sample is added to the running sums that SendMetrics later
                // averages.
                if (((this.latencySum + latency) < long.MaxValue) && ((this.throughputSum + throughput) < long.MaxValue))
                {
                    this.latencySum += latency;
                    this.throughputSum += throughput;
                }
                else
                {
                    // Averaging branch: averages are taken per counted frame, as in SendMetrics,
                    // and nothing is sent from here.
                    var calculatedLatency = (int)(this.latencySum / this.frames);
                    var calculatedThroughput = (int)(this.throughputSum / this.frames);
                    // Frames over the 5-second window give frames per second, for example 150
                    // frames become 30.
                    var calculatedFrames = (short)(this.frames / 5);

                    Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Metrics, LatencySum: {this.latencySum}, ThroughPutSum: {this.throughputSum}, Frames: {this.frames} ");
                    Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Metrics, Latency: {calculatedLatency}, ThroughPut: {calculatedThroughput} Kbps, FramePerSecond: {calculatedFrames} ");

                    // Counters are cleared only when both averages are positive; otherwise the
                    // sums are kept and only a log line is written.
                    if (calculatedLatency > 0 && calculatedThroughput > 0)
                    {
                        Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Sending Metrics, Latency: {calculatedLatency}, ThroughPut: {calculatedThroughput} Kbps, FramePerSecond: {calculatedFrames} ");
                        this.latencySum = 0;
                        this.throughputSum = 0;
                        this.frames = 0;
                    }
                    else
                    {
                        Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Wrong Metrics, Latency: {calculatedLatency}, ThroughPut: {calculatedThroughput} Kbps, FramePerSecond: {calculatedFrames} ");
                    }
                }
            }
        }

        /// <summary>
        /// Sends the metrics.
        /// </summary>
        /// <param name="stateInfo">The state information.</param>
        public void SendMetrics(object stateInfo)
        {
            // Everything runs inside a try so that no exception escapes the timer callback;
            // failures are only logged.
            try
            {
                // The timer state is the RemoteControl passed to Start; a value of another type
                // makes this cast throw, which the catch below logs.
                var remoteControl = (RemoteControl)stateInfo;
                Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Interval Triggered ");
                uint latency = 0, throughput = 0;
                ushort fps = 0;

                lock (this.samplerLock)
                {
                    // When no frame arrived in the interval the frame count is zero, the averages
                    // are taken as zero and the counters are still cleared.
                    latency = this.frames > 0 ? (uint)(this.latencySum / this.frames) : 0;
                    // Worked example: latencySum 3000, throughputSum 600000 and 150 frames give
                    // latency 20, throughput 4000 Kbps and fps 30.
                    throughput = this.frames > 0 ? (uint)(this.throughputSum / this.frames) : 0;
                    // Integer division drops remainders, so fewer than 5 frames in a window report
                    // 0 fps.
                    fps = (ushort)(this.frames / 5);

                    Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Metrics, LatencySum: {this.latencySum}, ThroughPutSum: {this.throughputSum}, Frames: {this.frames} ");
                    Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Metrics, Latency: {latency}, ThroughPut: {throughput} Kbps, FramePerSecond: {fps} ");

                    // Counters are cleared on every tick whatever the result, so each report
                    // covers only the last interval.
                    this.latencySum = 0;
                    this.throughputSum = 0;
                    this.frames = 0;
                }

                // A report is sent only when both averages are positive, so an idle interval sends
                // nothing.
                if (latency > 0 && throughput > 0)
                {
                    Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Sending Metrics, Latency: {latency}, ThroughPut: {throughput} Kbps, FramePerSecond: {fps} ");
                    var msg = StreamingMetrics.Create(throughput, latency, fps);
                    // The send is started but not awaited, so its outcome is not observed by this
                    // method.
                    remoteControl?.SendAsync(msg);

                    // With a null state the message is built but not sent, and only this log line
                    // records it.
                    if (remoteControl == null)
                    {
                        Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), "Failed to Send Metrics, StateObject RemoteControl is null");
                    }
                }
                else
                {
                    Logger.LogVerbose(nameof(StreamingMetricsSampler), nameof(SendMetrics), $"Wrong Metrics, Latency: {latency}, ThroughPut: {throughput} Kbps, FramePerSecond: {fps} ");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not its type or stack.
                Logger.LogError(nameof(StreamingMetricsSampler), nameof(SendMetrics), "Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Stops the periodic callbacks; the counters themselves are left as they are.
            this.tachoMeter?.Dispose();
        }
    }
}
