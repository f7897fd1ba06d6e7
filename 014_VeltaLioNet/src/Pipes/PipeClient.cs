using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading.Tasks;
using VeltaLio.Diagnostics;


namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// Represents the client that connects to a PipeServer's channel.
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    public class PipeClient<TData> : PipeClient, IChannel<TData>
    {
        private readonly Func<TData, byte[]> dataSerializer;
        private readonly Func<byte[], TData> dataDeserializer;

        private static readonly object RECEIVED_EVENT = new object();

        /// <summary>
        /// EventHandler fires when the PipeClient has completed a message.
        /// </summary>
        public event ReceivedEventHandler<TData> Received
        {
            add => AddHandler(RECEIVED_EVENT, value);
            remove => RemoveHandler(RECEIVED_EVENT, value);
        }

        /// <summary>
        /// Create an instance of PipeClient.
        /// </summary>
        /// <param name="framer">A Framer that frames the message so that PipeClient can send and/or receive messages in a frame.</param>
        /// <param name="dataSerializer">Serializes TData into a byte[]</param>
        /// <param name="dataDeserializer">Deserializes a byte[] into TData</param>
        public PipeClient(Framer framer, Func<TData, byte[]> dataSerializer, Func<byte[], TData> dataDeserializer)
            : base(framer)
        {
            this.dataSerializer = dataSerializer;
            this.dataDeserializer = dataDeserializer;
        }

        /// <summary>
        /// Sends a TData message to the PipeServer's channel.
        /// </summary>
        /// <param name="data">The TData to send.</param>
        /// <returns>True or False, depending of the TData was sent or not.</returns>
        public async Task<bool> SendAsync(TData data)
        {
            return await base.SendAsync(dataSerializer(data)).SuppressContextFlow();
        }

        /// <summary>
        /// Called when the PipeClient has received byte[] data.
        /// </summary>
        /// <param name="data">The byte[] data received.</param>
        protected override void OnReceived(byte[] data)
        {
            base.OnReceived(data);

            OnReceived(dataDeserializer(data));
        }

        /// <summary>
        /// Called when the PipeClient has received TData.
        /// </summary>
        /// <param name="data">The TData received.</param>
        protected virtual void OnReceived(TData data)
        {
            NotifyReceived(data);
        }

        /// <summary>
        /// Raise the Received event.
        /// </summary>
        /// <param name="data">The TData received.</param>
        protected void NotifyReceived(TData data)
        {
            try
            {
                GetHandler<ReceivedEventHandler<TData>>(RECEIVED_EVENT)?.Invoke(this, data);
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeClient", "NotifyReceived", ex);
            }
        }
    }

    /// <summary>
    /// Represents the client that connects to a PipeServer's channel.
    /// </summary>
    public class PipeClient : PipeStreamClient
    {
        private string name;
        private NamedPipeClientStream pipeClientStream;

        /// <summary>
        /// The name of the PipeClient.
        /// </summary>
        public override string Name => name;

        /// <summary>
        /// Create an instance of PipeClient.
        /// </summary>
        /// <param name="framer"></param>
        public PipeClient(Framer framer) : base(framer)
        {
        }

        /// <summary>
        /// Creates an instance of NamedPipeClientStream and attempts to connect to the PipeServer that matches the serverName and pipeName parameters.
        /// The default timeout that Connect will wait for is 3 seconds.
        /// </summary>
        /// <param name="serverName">The server name, "." is the local machine, or the name of a remote machine.</param>
        /// <param name="pipeName">The name of the PipeServer.</param>
        /// <param name="timeout">Optional, the time to wait for client to connect. Default is 3 seconds.</param>
        /// <returns>True if the client has connected to the server.</returns>
        public virtual bool Connect(string serverName, string pipeName, int timeout = 3000)
        {
            try
            {
                pipeClientStream?.Dispose();
                name = @"\\" + serverName + @"\" + pipeName;
                
                pipeClientStream =
                    new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous,
                        TokenImpersonationLevel.Identification);
                
                pipeClientStream.Connect(timeout);

                return pipeClientStream.IsConnected;
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeClient", "Connect", ex);
                return false;
            }
        }

        /// <summary>
        /// Creates an instance of NamedPipeClientStream and attempts to connect to the PipeServer that matches the serverName and pipeName parameters.
        /// The default timeout that Connect will wait for is 3 seconds.
        /// </summary>
        /// <param name="serverName">The server name, "." is the local machine, or the name of a remote machine.</param>
        /// <param name="pipeName">The name of the PipeServer.</param>
        /// <param name="timeout">Optional, the time to wait for client to connect. Default is 3 seconds.</param>
        /// <returns>Task[True] if the client has connected to the server.</returns>
        public virtual async Task<bool> ConnectAsync(string serverName, string pipeName, int timeout = 3000)
        {
            try
            {
                pipeClientStream?.Dispose();
                name = @"\\" + serverName + @"\" + pipeName;

                pipeClientStream =
                    new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous,
                        TokenImpersonationLevel.Identification);

                await pipeClientStream.ConnectAsync(timeout);

                return pipeClientStream.IsConnected;
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeClient", "ConnectAsync", ex);
                return false;
            }
        }

        /// <summary>
        /// Begin an asynchronous read from the pipe.
        /// </summary>
        /// <returns></returns>
        protected override bool OnReceive()
        {
            try
            {
                ReceiveAsync(pipeClientStream);

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeClient", "Receive", ex);
                return false;
            }
        }

        /// <summary>
        /// Closes the client connection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            pipeClientStream?.Dispose();

            base.Dispose(disposing);
        }
    }
}
