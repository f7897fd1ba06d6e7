using VeltaLio.Device.Tools.Encoders;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CodecControlType = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecInfo.CodecControlType;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Streams one display: captures the frames that changed, encodes each whole frame through
    /// the imaging and sends it to the console through the remote control tool, at the frame rate
    /// of the encoder options. With the dynamic codec control the frame interval and bitrate follow
    /// the congestion control, fed by the console's frame acknowledgements.
    /// </summary>
    public class ScreenStreamer : IDisposable
    {
        private readonly RemoteControl remoteControl;
        private readonly IDisplayCapture displayCapture;
        private readonly IDisplayDevice display;
        private readonly IImaging imaging;
        private readonly IStreamingMeasurements measurements = new StreamingMeasurements();
        private readonly ICongestionControl congestionControl;
        private readonly ConcurrentDictionary<int, DateTime> sentFrames = new ConcurrentDictionary<int, DateTime>();
        private readonly object stateLock = new object();
        private CancellationTokenSource cancellation;
        private Task streamTask;
        private volatile bool fullFrameRequested;
        private volatile bool optionsChanged;
        private int frameId;
        private double frameIntervalMs;
        private Size sentSize;

        public ScreenStreamer(RemoteControl remoteControl, IDisplayCapture displayCapture, IDisplayDevice display, IImaging imaging)
        {
            this.remoteControl = remoteControl;
            this.displayCapture = displayCapture;
            this.display = display;
            this.imaging = imaging;
            congestionControl = new BasicCongestionControl(measurements);
            measurements.AckReceived += OnMeasuredAck;
            remoteControl.ImageAckReceived += OnImageAck;
        }

        public int DisplayId => display.Id;

        public StreamingState State { get; private set; } = StreamingState.Idle;

        public BitmapEncoderOptions CurrentEncoderOptions { get; private set; }

        /// <summary>
        /// The quality level the codec parameters were last set for.
        /// </summary>
        public byte ImageQuality { get; private set; }

        public bool IsStreaming() => State == StreamingState.Streaming;

        /// <summary>
        /// The codec parameters were updated for this level, so the next frame reloads the encoder
        /// options.
        /// </summary>
        public void SetImageQuality(byte quality)
        {
            ImageQuality = quality;
            optionsChanged = true;
        }

        /// <summary>
        /// The next frame is sent whole even if nothing changed.
        /// </summary>
        public void SendFullFrame()
        {
            fullFrameRequested = true;
        }

        /// <summary>
        /// Prepares the desktop and the display and starts the capture loop. Does nothing while
        /// streaming or paused; a display that fails to initialize leaves the streamer Faulted.
        /// </summary>
        public Task StartAsync()
        {
            lock (stateLock)
            {
                if (State == StreamingState.Streaming || State == StreamingState.Paused)
                {
                    return Task.CompletedTask;
                }

                var options = LoadEncoderOptions();
                display.SetupDesktopForStreaming();
                if (display.Initialize(options) < Result.Ok)
                {
                    Logger.LogError(nameof(ScreenStreamer), nameof(StartAsync), $"Display {DisplayId} failed to initialize: {display.GetLastError()}");
                    SetState(StreamingState.Faulted);
                    return Task.CompletedTask;
                }

                display.StartStream();
                measurements.Start();
                StreamingMetricsSampler.Instance.Start(remoteControl);
                fullFrameRequested = true;
                cancellation = new CancellationTokenSource();
                SetState(StreamingState.Streaming);
                var token = cancellation.Token;
                streamTask = Task.Run(() => StreamAsync(token));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ends the capture loop and restores the desktop.
        /// </summary>
        public async Task StopAsync()
        {
            Task task;
            lock (stateLock)
            {
                if (State != StreamingState.Streaming && State != StreamingState.Paused)
                {
                    return;
                }
                cancellation?.Cancel();
                task = streamTask;
            }

            try
            {
                await (task ?? Task.CompletedTask).SuppressContextFlow();
            }
            catch (OperationCanceledException)
            {
            }

            lock (stateLock)
            {
                display.StopStream();
                display.RestoreDesktopAfterStreaming(StreamingState.Idle);
                measurements.Stop();
                StreamingMetricsSampler.Instance.Stop();
                sentFrames.Clear();
                SetState(StreamingState.Idle);
            }
        }

        public bool Pause()
        {
            lock (stateLock)
            {
                if (State != StreamingState.Streaming)
                {
                    return false;
                }
                display.RestoreDesktopAfterStreaming(StreamingState.Paused);
                SetState(StreamingState.Paused);
                return true;
            }
        }

        /// <summary>
        /// Streaming goes on with a whole frame.
        /// </summary>
        public bool Resume()
        {
            lock (stateLock)
            {
                if (State != StreamingState.Paused)
                {
                    return false;
                }
                fullFrameRequested = true;
                SetState(StreamingState.Streaming);
                return true;
            }
        }

        /// <summary>
        /// Tells the console about a security notice (the feature in question as UTF-8 text).
        /// </summary>
        public Task SecurtiyNotification(ClientSecurityPolicyType type, string featureType)
        {
            var notification = new ClientSecurityNotification { NotificationType = type, NotificationInfo = Encoding.UTF8.GetBytes(featureType ?? string.Empty) };
            return remoteControl.SendAsync(notification);
        }

        public Task ClearSecurityNotification()
        {
            return SecurtiyNotification(ClientSecurityPolicyType.None, string.Empty);
        }

        /// <summary>
        /// Desktop X of a point in the frames sent, which may be scaled.
        /// </summary>
        public int GetDesktopX(int x, int y)
        {
            var width = sentSize.Width > 0 ? sentSize.Width : display.Bounds.Width;
            return display.Bounds.Left + (int)((long)x * display.Bounds.Width / Math.Max(1, width));
        }

        public int GetDesktopY(int x, int y)
        {
            var height = sentSize.Height > 0 ? sentSize.Height : display.Bounds.Height;
            return display.Bounds.Top + (int)((long)y * display.Bounds.Height / Math.Max(1, height));
        }

        public void Dispose()
        {
            try
            {
                StopAsync().Wait(5000);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ScreenStreamer), nameof(Dispose), ex);
            }
            remoteControl.ImageAckReceived -= OnImageAck;
            measurements.Release();
            cancellation?.Dispose();
        }

        /// <summary>
        /// The codec parameters of the tool's active encoding, over defaults for PNG at the default
        /// frame rate.
        /// </summary>
        private BitmapEncoderOptions LoadEncoderOptions()
        {
            var options = new BitmapEncoderOptions { Encoding = remoteControl.ActiveImageEncoding, ScaleFactor = 1.0f, FrameRate = CodecParametersUtils.DefaultFrameRate };
            remoteControl.TryGetBitmapEncoderOptions(ref options);
            options.Encoding = remoteControl.ActiveImageEncoding;
            CurrentEncoderOptions = options;
            frameIntervalMs = 1000.0 / Math.Max(1, options.FrameRate);
            optionsChanged = false;
            return options;
        }

        private async Task StreamAsync(CancellationToken token)
        {
            using (var frame = Frame.Create())
            {
                while (!token.IsCancellationRequested)
                {
                    var started = DateTime.UtcNow;
                    if (State == StreamingState.Streaming)
                    {
                        try
                        {
                            await CaptureAndSendAsync(frame, token).SuppressContextFlow();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(nameof(ScreenStreamer), nameof(StreamAsync), ex);
                        }
                    }

                    var wait = frameIntervalMs - (DateTime.UtcNow - started).TotalMilliseconds;
                    try
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(1, wait)), token).SuppressContextFlow();
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A display that lost its output is initialized again. Nothing is sent when the frame did
        /// not change, unless a whole frame was asked for.
        /// </summary>
        private async Task CaptureAndSendAsync(Frame frame, CancellationToken token)
        {
            if (optionsChanged)
            {
                display.Initialize(LoadEncoderOptions());
            }
            if (display.State == DisplayDeviceState.Reinitialize)
            {
                display.Initialize(CurrentEncoderOptions);
            }

            var options = CurrentEncoderOptions;
            Result result;
            bool changed;
            if (fullFrameRequested)
            {
                fullFrameRequested = false;
                result = display.GetFrame(options, frame, out Segment segment);
                changed = segment != null;
            }
            else
            {
                result = display.GetFrameChange(options, frame, out IEnumerable<Segment> dirtySegments);
                changed = dirtySegments?.Any() ?? false;
            }

            if (result != Result.Ok || !changed || frame.IsEmpty)
            {
                return;
            }

            var whole = new[] { new Segment { Bounds = new Rectangle(Point.Empty, frame.Size) } };
            if (imaging.Encode(options, frame, whole, out IEnumerable<Segment> encodedSegments) != Result.Ok)
            {
                return;
            }

            foreach (var encoded in encodedSegments)
            {
                var id = Interlocked.Increment(ref frameId);
                sentSize = encoded.Bounds.Size;
                var post = new ImageFramePost
                {
                    FrameId = id,
                    DisplayId = DisplayId,
                    Encoding = ImgEncoding.PNG,
                    Width = encoded.Bounds.Width,
                    Height = encoded.Bounds.Height,
                    Image = encoded.EncodedBuffer
                };
                var sentAt = DateTime.UtcNow;
                sentFrames[id] = sentAt;
                measurements.NotifyFrameSent(sentAt, encoded.EncodedBuffer.Length);
                StreamingMetricsSampler.Instance.AddFrame(this);
                await remoteControl.SendImageFrameAsync(post, options, token).SuppressContextFlow();
            }

            if (remoteControl.SelectedCodecControlType == CodecControlType.Auto)
            {
                AdjustToCongestion(options);
            }
        }

        /// <summary>
        /// The frame interval stays between the selected frame rate and the minimum one. A new
        /// bitrate goes to the capture and the imaging, and the console is told.
        /// </summary>
        private void AdjustToCongestion(BitmapEncoderOptions options)
        {
            frameIntervalMs = Math.Min(1000.0 / CodecParametersUtils.MinFrameRate,
                Math.Max(1000.0 / Math.Max(1, options.FrameRate), congestionControl.RecommendedFrameIntervalMs(frameIntervalMs)));

            var bitrate = (int)congestionControl.RecommendedBitrateBpsAdjustment(options.Bitrate, options.MinBitrate, options.MaxBitrate);
            if (bitrate != options.Bitrate && bitrate > 0)
            {
                displayCapture.UpdateBitrate(bitrate);
                imaging.UpdateBitrate(bitrate);
                var changes = new CodecParametersChangedPost();
                changes.Add(new CodecParametersChangedPost.ChangeData { ParameterName = CodecParametersNames.SelectedBitrateBps, NewParameterValue = $"{bitrate}", OldParameterValue = $"{options.Bitrate}" });
                options.Bitrate = bitrate;
                CurrentEncoderOptions = options;
                _ = remoteControl.SendCodecParametersChangesAsync(changes);
            }
        }

        private void OnImageAck(ImageFramePostAck ack)
        {
            if (ack.DisplayId == DisplayId && sentFrames.TryRemove(ack.FrameId, out DateTime sentAt))
            {
                measurements.NotifyAckReceived(sentAt, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Each acknowledged frame adds its round trip (ms) and throughput (Kbps) to the metrics
        /// sent to the console.
        /// </summary>
        private void OnMeasuredAck((long total_frame_size, TimeSpan rtt) ack)
        {
            var milliseconds = Math.Max(1, (int)ack.rtt.TotalMilliseconds);
            StreamingMetricsSampler.Instance.AddMetric(milliseconds, (int)(ack.total_frame_size * 8 / milliseconds));
        }

        /// <summary>
        /// The tool and the capture hear of each change.
        /// </summary>
        private void SetState(StreamingState state)
        {
            State = state;
            remoteControl.NotifyStreamingStateChanged(state, DisplayId);
            displayCapture.OnStreamingStateChanged(state, DisplayId);
        }
    }
}
