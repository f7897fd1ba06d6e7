using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Diagnostics;

namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// Represents the client that connects to a PipeServer's channel.
    /// </summary>
    public abstract class PipeStreamClient<TData> : PipeStreamClient, IChannel<TData>, IChannel
    {
        private readonly Func<TData, byte[]> dataSerializer;
        private readonly Func<byte[], TData> dataDeserializer;
        private static readonly object RECEIVED_EVENT = new object();

        /// <summary>
        /// EventHandler fires when the PipeStreamClient has completed a message.
        /// </summary>
        event ReceivedEventHandler<TData> IChannel<TData>.Received
        {
            add => AddHandler(RECEIVED_EVENT, value);
            remove => RemoveHandler(RECEIVED_EVENT, value);
        }

        /// <summary>
        /// Sends a message to the PipeStreamServer's channel.
        /// </summary>
        /// <param name="data">The message to send.</param>
        /// <returns>True or False, depending of the message was sent or not.</returns>
        public Task<bool> SendAsync(TData data)
        {
            return base.SendAsync(dataSerializer(data));
        }

        protected override void OnReceived(byte[] data)
        {
            base.OnReceived(data);

            OnReceived(dataDeserializer(data));
        }

        protected virtual void OnReceived(TData data)
        {
            NotifyReceived(data);
        }

        protected void NotifyReceived(TData data)
        {
            try
            {
                GetHandler<ReceivedEventHandler<TData>>(RECEIVED_EVENT)?.Invoke(this, data);
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeStreamClient", "NotifyReceived", ex);
            }
        }

        protected PipeStreamClient(Framer framer, Func<TData, byte[]> dataSerializer, Func<byte[], TData> dataDeserializer)
            : base(framer)
        {
            this.dataSerializer = dataSerializer;
            this.dataDeserializer = dataDeserializer;
        }
    }

    /// <summary>
    /// A client channel over a pipe stream: frames are written to the stream and a read loop feeds
    /// what arrives to the framer until the peer closes the pipe.
    /// </summary>
    public abstract class PipeStreamClient : ClientChannel
    {
        private const int READ_BUFFER_SIZE = 65536;
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private PipeStream pipeStream;

        /// <summary>
        /// True while the pipe stream is connected.
        /// </summary>
        public override bool IsOpen => pipeStream?.IsConnected ?? false;

        protected PipeStreamClient(Framer framer) : base(framer)
        {
        }

        protected PipeStreamClient(Framer framer, PipeStream pipeStream) : base(framer)
        {
            this.pipeStream = pipeStream;
        }

        /// <summary>
        /// Reads from the pipe stream until it closes, then raises Disconnected.
        /// </summary>
        /// <param name="stream">The connected pipe stream.</param>
        protected async Task ReceiveAsync(PipeStream stream)
        {
            pipeStream = stream;
            var buffer = new byte[READ_BUFFER_SIZE];
            try
            {
                while (!IsDisposed && stream.IsConnected)
                {
                    var count = await stream.ReadAsync(buffer, 0, buffer.Length, GetCancellationToken()).SuppressContextFlow();
                    if (count <= 0)
                    {
                        break;
                    }

                    ProcessReceived(buffer, 0, count);
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation("PipeStreamClient", "ReceiveAsync", $"{Name}: {ex.Message}");
            }

            NotifyDisconnected();
        }

        protected override async Task<bool> OnSendAsync(byte[] data, CancellationToken cancellationToken)
        {
            await writeLock.WaitAsync(cancellationToken).SuppressContextFlow();
            try
            {
                await pipeStream.WriteAsync(data, 0, data.Length, cancellationToken).SuppressContextFlow();
                await pipeStream.FlushAsync(cancellationToken).SuppressContextFlow();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeStreamClient", "OnSendAsync", ex);
                return false;
            }
            finally
            {
                writeLock.Release();
            }
        }

        protected override Task OnDisconnectAsync()
        {
            pipeStream?.Dispose();
            return Task.CompletedTask;
        }
    }
}
