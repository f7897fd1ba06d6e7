using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using VeltaLio.Diagnostics;


namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// Represents a remote client the is connected to the PipeServer.
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    public class PipeRemoteClient<TData> : PipeRemoteClient, IChannel<TData>, IChannel
    {
        private readonly Func<TData, byte[]> dataSerializer;
        private readonly Func<byte[], TData> dataDeserializer;

        private static readonly object RECEIVED_EVENT = new object();

        /// <summary>
        /// EventHandler fires when the PipeRemoteClient has completed a message.
        /// </summary>
        public event ReceivedEventHandler<TData> Received
        {
            add => AddHandler(RECEIVED_EVENT, value);
            remove => RemoveHandler(RECEIVED_EVENT, value);
        }

        /// <summary>
        /// Called when the PipeRemoteClient has received byte[] data.
        /// </summary>
        /// <param name="data">The byte[] data received.</param>
        protected override void OnReceived(byte[] data)
        {
            base.OnReceived(data);

            OnReceived(dataDeserializer(data));
        }

        /// <summary>
        /// Called when the PipeRemoteClient has received TData.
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
                Logger.LogError("PipeRemoteClient", "NotifyReceived", ex);
            }
        }

        /// <summary>
        /// Sends TData to the PipeClient.
        /// </summary>
        /// <param name="data">The TData to be sent.</param>
        /// <returns></returns>
        public Task<bool> SendAsync(TData data)
        {
            return base.SendAsync(dataSerializer(data));
        }

        /// <summary>
        /// Create an instance of PipeRemoteClient.
        /// </summary>
        /// <param name="name">The name of the remote client, usually the pipe name.</param>
        /// <param name="namedPipeServerStream">The instance of NamedPipeServerStream that is being managed for communication.</param>
        /// <param name="framer">A Framer that frames the message so that PipeClient can send and/or receive messages in a frame.</param>
        /// <param name="dataSerializer">Serializes TData into a byte[]</param>
        /// <param name="dataDeserializer">Deserializes a byte[] into TData</param>
        protected internal PipeRemoteClient(string name, NamedPipeServerStream namedPipeServerStream, 
            Framer framer, Func<TData, byte[]> dataSerializer, Func<byte[], TData> dataDeserializer)
            : base(name, namedPipeServerStream, framer)
        {
            this.dataSerializer = dataSerializer;
            this.dataDeserializer = dataDeserializer;
        }
    }

    /// <summary>
    /// Represents a remote client the is connected to the PipeServer.
    /// </summary>
    public class PipeRemoteClient : PipeStreamClient
    {
        private readonly string name;

        /// <summary>
        /// The name of the remote client, usually the pipe name.
        /// </summary>
        public override string Name => name;

        /// <summary>
        /// The server end of the pipe the client is connected to.
        /// </summary>
        public NamedPipeServerStream NamedPipeServer { get; }

        /// <summary>
        /// The handle of the server end of the pipe.
        /// </summary>
        public SafePipeHandle SafePipeHandle => NamedPipeServer.SafePipeHandle;

        /// <summary>
        /// Create an instance of PipeRemoteClient.
        /// </summary>
        /// <param name="name">The name of the remote client, usually the pipe name.</param>
        /// <param name="namedPipeServerStream">The instance of NamedPipeServerStream that is being managed for communication.</param>
        /// <param name="framer">A Framer that frames the message so that PipeClient can send and/or receive messages in a frame.</param>
        protected internal PipeRemoteClient(string name, NamedPipeServerStream namedPipeServerStream, Framer framer)
            : base(framer, namedPipeServerStream)
        {
            this.name = name;
            NamedPipeServer = namedPipeServerStream;
        }

        /// <summary>
        /// The user name of the client at the other end of the pipe.
        /// </summary>
        public string GetImpersonationUserName()
        {
            return NamedPipeServer.GetImpersonationUserName();
        }

        /// <summary>
        /// The native handle of the pipe; on Linux and macOS it is the socket of the connection.
        /// </summary>
        public IntPtr GetSocketHandle()
        {
            return NamedPipeServer.SafePipeHandle.DangerousGetHandle();
        }

        /// <summary>
        /// Closes the connection with the client.
        /// </summary>
        public void Disconnect()
        {
            DisconnectAsync().GetAwaiter().GetResult();
        }

        protected override bool OnReceive()
        {
            try
            {
                ReceiveAsync(NamedPipeServer);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeRemoteClient", "Receive", ex);
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            NamedPipeServer?.Dispose();

            base.Dispose(disposing);
        }
    }
}
