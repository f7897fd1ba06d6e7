/*
 * Wraps a SocketClient behind IClientTransportChannel and re-raises its disconnect and receive
 * events as this channel's events, tagged with Identifier. Connect starts an asynchronous connect
 * and reports Connected or Failed through ConnectionResult, after which the caller calls
 * BeginDataRead to start receiving. Sending goes through SendDataAsync, and five interface members
 * throw NotSupportedException. Dispose releases the socket and nulls it, after which IsOpen
 * reports false and BeginDataRead does nothing.
 */
namespace VeltaLio.Tools.ProtocolStack.LinkLayer
{
    using VeltaLio.Net;
    using System;
    using System.Threading.Tasks;

    internal class ClientTransportChannelAdaptor : IClientTransportChannel
    {
        private long bytesReceived;
        private long bytesTransferred;
        private SocketClient channel;
        private RawTransportChannelConfig config;
        private DateTime connectedTime = DateTime.MinValue;
        private DateTime disconnectedTime = DateTime.MinValue;

        internal ClientTransportChannelAdaptor(SocketClient channel, string identifier, RawTransportChannelConfig config)
        {
            this.channel = channel;
            Identifier = identifier;
            this.config = config;
            // Hooking the socket events here means subscribers to this adaptor get data and
            // disconnect notices from construction on, with no separate setup call.
            this.channel.Disconnected += OnClientChannelDisconnected;
            this.channel.Received += OnClientChannelDataReceived;
        }

        private void OnClientChannelDataReceived(object sender, byte[] data, System.Net.EndPoint remoteEndPoint)
        {
            // The socket's remote endpoint is dropped, and Identifier is passed instead so one
            // handler can tell several channels apart.
            OnDataReceived?.Invoke(this, data, Identifier);
        }

        private void OnClientChannelDisconnected(object sender, System.EventArgs e)
        {
            OnChannelDisconnected?.Invoke(this, Identifier);
        }

        public long BytesReceived => bytesReceived;

        public long BytesTransferred => bytesTransferred;

        public System.DateTime ConnectedTime => connectedTime;

        public System.DateTime DisconnectedTime => disconnectedTime;

        public string Identifier { get; set; }

        /// <summary>
        /// Reports false instead of throwing once Dispose has cleared the socket.
        /// </summary>
        public bool IsOpen => channel == null ? false : channel.IsOpen;

        public byte LinkType { get; set; }

        public ushort ModuleId { get; set; }

        /// <summary>
        /// Null when the socket is gone or has no remote endpoint yet.
        /// </summary>
        public string RemoteAddress => channel?.RemoteEndPoint?.ToString();

        public event OnChannelDisconnectedDelegate OnChannelDisconnected;
        public event OnDataReceivedDelegate OnDataReceived;
        public event OnChannelConnectionResultDelegate ConnectionResult;

        /// <summary>
        /// 開始接收通訊頻道的資料。
        /// </summary>
        public void BeginDataRead()
        {
            if (channel != null)
                channel.Receive();
        }

        /// <summary>
        /// not use
        /// </summary>
        /// <param name="chToBind"></param>
        public void BindTransport(ITransportChannel chToBind)
        {
            throw new NotSupportedException("BindTransport");
        }

        /// <summary>
        /// not use
        /// </summary>
        public void ClearBufferedData()
        {
            throw new NotSupportedException("ClearBufferedData");
        }

        /// <summary>
        /// not use
        /// </summary>
        public void DisableFraming()
        {
            throw new NotSupportedException("DisableFraming");
        }

        /// <summary>
        /// 與遠端斷線
        /// </summary>
        public void Disconnect()
        {
            // The returned task is not awaited, so this returns before the disconnect completes.
            channel.DisconnectAsync();
        }

        /// <summary>
        /// 建立連線，建立完後可以使用 ConnectionResult 回傳的事件來啟動開始接收的動作
        /// </summary>
        /// <param name="objectIdentifier"></param>
        public void Connect(string host, int port, object objectIdentifier)
        {
            // The continuation runs when the connect task ends, so ConnectionResult handlers may
            // be raised on a different thread from the caller.
            channel.ConnectAsync(host, port).ContinueWith(t =>
            {
                // The result is read only after a normal completion, so a faulted or cancelled
                // connect reports Failed rather than rethrowing. A connect that completes but
                // returns false also reports Failed.
                if (t.Status == TaskStatus.RanToCompletion && t.Result)
                    ConnectionResult?.Invoke(this, Identifier, new ConnectionEventResult() { ConnectionResult = EnumConnectionResult.Connected });
                else
                    ConnectionResult?.Invoke(this, Identifier, new ConnectionEventResult() { ConnectionResult = EnumConnectionResult.Failed });
            });
        }

        /// <summary>
        /// 建立連線，建立完後可以使用 ConnectionResult 回傳的事件來啟動開始接收的動作
        /// </summary>
        /// <param name="objectIdentifier"></param>
        public void Connect(object objectIdentifier)
        {
            // Uses the host and port from the config given to the constructor.
            Connect(config.RemoteEndpoint.Address, config.RemoteEndpoint.Port, objectIdentifier);
        }

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            channel?.Dispose();
            // Clearing the field makes a second Dispose harmless, because the null-conditional
            // call skips it.
            channel = null;
        }

        /// <summary>
        /// 傳送傳入的參數值。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> SendDataAsync(byte[] data)
        {
            // Returns the socket's own success flag for this send.
            return await channel.SendAsync(data).SuppressContextFlow();
        }

        /// <summary>
        /// not use
        /// </summary>
        /// <param name="recvBufferSize"></param>
        public void SetRecvBufferSize(int recvBufferSize)
        {
            throw new NotSupportedException("SetRecvBufferSize");
        }

        /// <summary>
        /// not use
        /// </summary>
        /// <param name="tch"></param>
        public void UnbindTransport(ITransportChannel tch)
        {
            throw new NotSupportedException("UnbindTransport");
        }
    }
}
