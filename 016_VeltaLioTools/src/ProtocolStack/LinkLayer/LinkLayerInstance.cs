namespace VeltaLio.Tools.ProtocolStack.LinkLayer
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using VeltaLio.Diagnostics;
    using VeltaLio.Net;
    using VeltaLio.Tools.Messages;

    /// <summary>
    /// One link to the support server: a TCP (or TLS for STCP) channel through
    /// ClientTransportChannelAdaptor, each message carried in one FrameA frame. Link events report
    /// the handle given to ActivateLink as their callback object.
    ///
    /// Dead-link detection: while enabled, a keep-alive frame (a payload of the single byte 0) is
    /// sent every period, and when nothing at all has arrived for a whole period the idle time is
    /// reported through OnLinkInactivityTimeout. Keep-alive frames are not passed on.
    /// </summary>
    public class LinkLayerInstance : IDisposable
    {
        private static readonly byte[] KeepAlive = { 0 };
        private readonly string handle;
        private ClientTransportChannelAdaptor channel;
        private Timer deadLinkTimer;
        private long lastReceivedTicks;

        public event LinkActivatedDelegate OnLinkActivated;
        public event LinkActivationFailedDelegate OnLinkActivationFailed;
        public event LinkDeactivatedDelegate OnLinkDeactivated;
        public event OnLinkDataReceivedDelegate OnDataReceived;
        public event OnLinkInactivityTimeoutDelegate OnLinkInactivityTimeout;

        public LinkLayerInstance(string handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Connects to config's end point; the outcome comes through OnLinkActivated or
        /// OnLinkActivationFailed.
        /// </summary>
        public void ActivateLink(RawTransportChannelConfig config, string callbackHandle)
        {
            SocketClient client;
            switch (config.transportChannelInUse)
            {
                case enumTransportChannel.TCP:
                    client = new SocketClient(new FrameA());
                    break;
                case enumTransportChannel.STCP:
                    client = new SecureTcpClient(new FrameA());
                    break;
                default:
                    OnLinkActivationFailed?.Invoke("Transport not supported: " + config.transportChannelInUse, callbackHandle);
                    return;
            }

            channel = new ClientTransportChannelAdaptor(client, callbackHandle, config);
            channel.ConnectionResult += Channel_ConnectionResult;
            channel.OnDataReceived += Channel_OnDataReceived;
            channel.OnChannelDisconnected += Channel_OnChannelDisconnected;
            channel.Connect(callbackHandle);
        }

        private void Channel_ConnectionResult(object sender, object objectIdentifier, ConnectionEventResult result)
        {
            if (result.ConnectionResult != EnumConnectionResult.Connected)
            {
                Logger.Log($"LinkLayerInstance.ConnectionResult {handle}: {result.ConnectionResult}", "ERROR");
                OnLinkActivationFailed?.Invoke("Connection to " + handle + " failed", objectIdentifier);
                return;
            }

            Interlocked.Exchange(ref lastReceivedTicks, DateTime.UtcNow.Ticks);
            channel?.BeginDataRead();
            OnLinkActivated?.Invoke(objectIdentifier);
        }

        private void Channel_OnDataReceived(object sender, byte[] data, object objectIdentifier)
        {
            Interlocked.Exchange(ref lastReceivedTicks, DateTime.UtcNow.Ticks);
            if (data.Length == KeepAlive.Length && data[0] == KeepAlive[0])
                return;
            OnDataReceived?.Invoke(data, objectIdentifier);
        }

        private void Channel_OnChannelDisconnected(object sender, object objectIdentifier)
        {
            DisableDeadLinkDetection();
            OnLinkDeactivated?.Invoke(objectIdentifier);
        }

        /// <summary>
        /// Closes the channel; OnLinkDeactivated follows.
        /// </summary>
        public void DeactivateLink()
        {
            DisableDeadLinkDetection();
            try
            {
                channel?.Disconnect();
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(LinkLayerInstance), nameof(DeactivateLink), e);
            }
        }

        public void EnableDeadLinkDetection(int seconds)
        {
            var period = seconds * 1000;
            DisableDeadLinkDetection();
            deadLinkTimer = new Timer(OnDeadLinkTimer, period, period, period);
        }

        public void DisableDeadLinkDetection()
        {
            Interlocked.Exchange(ref deadLinkTimer, null)?.Dispose();
        }

        private async void OnDeadLinkTimer(object period)
        {
            try
            {
                var idle = (DateTime.UtcNow.Ticks - Interlocked.Read(ref lastReceivedTicks)) / TimeSpan.TicksPerMillisecond;
                if (idle >= (int)period)
                    OnLinkInactivityTimeout?.Invoke(idle);
                await SendAsync(KeepAlive).SuppressContextFlow();
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(LinkLayerInstance), nameof(OnDeadLinkTimer), e);
            }
        }

        public Task<bool> SendMessageAsync(SignalMessage message)
        {
            return SendAsync(message.GetBytes());
        }

        public Task<bool> SendMessageAsync(BearerMessage message)
        {
            return SendAsync(message.GetBytes());
        }

        private async Task<bool> SendAsync(byte[] data)
        {
            var current = channel;
            if (current == null || !current.IsOpen)
                return false;
            return await current.SendDataAsync(data).SuppressContextFlow();
        }

        public void Dispose()
        {
            DisableDeadLinkDetection();
            var current = Interlocked.Exchange(ref channel, null);
            if (current != null)
            {
                current.ConnectionResult -= Channel_ConnectionResult;
                current.OnDataReceived -= Channel_OnDataReceived;
                current.OnChannelDisconnected -= Channel_OnChannelDisconnected;
                current.Dispose();
            }
        }
    }
}
