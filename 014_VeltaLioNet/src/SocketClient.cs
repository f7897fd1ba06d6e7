namespace VeltaLio.Net
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using VeltaLio.Diagnostics;

    /// <summary>
    /// A TCP client channel. It connects through the registered proxy when one is configured for
    /// the host, otherwise directly.
    /// </summary>
    public class SocketClient : ClientChannel
    {
        private static readonly object SOCKET_RECEIVED_EVENT = new object();
        private const int READ_BUFFER_SIZE = 65536;
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private Socket socket;
        private Stream stream;
        private string name;

        public SocketClient(Framer framer = null) : base(framer)
        {
        }

        public override string Name => name;

        public override bool IsOpen => (socket?.Connected ?? false) && stream != null && !IsDisconnected;

        public EndPoint RemoteEndPoint { get; private set; }

        /// <summary>
        /// Fires with each message received, and the end point it came from.
        /// </summary>
        public new event SocketReceivedEventHandler Received
        {
            add => AddHandler(SOCKET_RECEIVED_EVENT, value);
            remove => RemoveHandler(SOCKET_RECEIVED_EVENT, value);
        }

        public async Task<bool> ConnectAsync(string host, int port)
        {
            try
            {
                name = $"{host}:{port}";
                if (!Proxy.CheckProxyConfiguration(host, port, out socket))
                {
                    var tcpClient = new TcpClient();
                    await tcpClient.ConnectAsync(host, port).SuppressContextFlow();
                    socket = tcpClient.Client;
                }

                RemoteEndPoint = socket.RemoteEndPoint;
                stream = await CreateStreamAsync(new NetworkStream(socket, true), host).SuppressContextFlow();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(SocketClient), nameof(ConnectAsync), $"{name}: {ex}");
                socket?.Close();
                return false;
            }
        }

        /// <summary>
        /// The stream the channel reads and writes over the connected socket.
        /// </summary>
        protected virtual Task<Stream> CreateStreamAsync(NetworkStream networkStream, string host)
        {
            return Task.FromResult<Stream>(networkStream);
        }

        protected override bool OnReceive()
        {
            if (stream == null)
            {
                return false;
            }

            _ = ReceiveAsync(stream);
            return true;
        }

        private async Task ReceiveAsync(Stream readStream)
        {
            var buffer = new byte[READ_BUFFER_SIZE];
            try
            {
                while (!IsDisposed)
                {
                    var count = await readStream.ReadAsync(buffer, 0, buffer.Length, GetCancellationToken()).SuppressContextFlow();
                    if (count <= 0)
                    {
                        break;
                    }

                    ProcessReceived(buffer, 0, count);
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation(nameof(SocketClient), nameof(ReceiveAsync), $"{name}: {ex.Message}");
            }

            NotifyDisconnected();
        }

        protected override void OnReceived(byte[] data)
        {
            base.OnReceived(data);
            try
            {
                GetHandler<SocketReceivedEventHandler>(SOCKET_RECEIVED_EVENT)?.Invoke(this, data, RemoteEndPoint);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(SocketClient), nameof(OnReceived), ex);
            }
        }

        protected override async Task<bool> OnSendAsync(byte[] data, CancellationToken cancellationToken)
        {
            await writeLock.WaitAsync(cancellationToken).SuppressContextFlow();
            try
            {
                await stream.WriteAsync(data, 0, data.Length, cancellationToken).SuppressContextFlow();
                await stream.FlushAsync(cancellationToken).SuppressContextFlow();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(SocketClient), nameof(OnSendAsync), ex);
                return false;
            }
            finally
            {
                writeLock.Release();
            }
        }

        protected override Task OnDisconnectAsync()
        {
            stream?.Dispose();
            socket?.Close();
            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            stream?.Dispose();
            socket?.Close();
            base.Dispose(disposing);
        }
    }
}
