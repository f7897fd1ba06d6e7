using System;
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
}
