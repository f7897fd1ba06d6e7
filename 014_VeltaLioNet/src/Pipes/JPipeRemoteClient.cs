using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// A remote client of a JPipeServer: JMessages travel as UTF-8 JSON, one per frame.
    /// SendWaitAsync waits for the reply that carries the request's sequence number.
    /// </summary>
    public class JPipeRemoteClient : PipeRemoteClient<JMessage>, IChannelWaitable<JMessage>
    {
        private readonly JMessageReplies replies = new JMessageReplies();

        public JPipeRemoteClient(string name, NamedPipeServerStream namedPipeServerStream, Framer framer)
            : base(name, namedPipeServerStream, framer, Serialize, Deserialize)
        {
        }

        internal static byte[] Serialize(JMessage message)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
        }

        internal static JMessage Deserialize(byte[] data)
        {
            return JsonConvert.DeserializeObject<JMessage>(Encoding.UTF8.GetString(data));
        }

        /// <summary>
        /// Sends the message and waits up to timeout ms for its reply; null when none comes.
        /// </summary>
        public Task<JMessage> SendWaitAsync(JMessage message, int timeout)
        {
            return replies.SendWaitAsync(SendAsync, message, timeout);
        }

        /// <summary>
        /// A reply someone waits for goes to that waiter; every other message is raised as Received.
        /// </summary>
        protected override void OnReceived(JMessage data)
        {
            if (!replies.TrySetResponse(data))
            {
                base.OnReceived(data);
            }
        }
    }

    /// <summary>
    /// The requests of one channel that wait for a reply, keyed by sequence number.
    /// </summary>
    internal class JMessageReplies
    {
        private readonly ConcurrentDictionary<int, (string Action, ResponseWaitHandle<JMessage> Handle)> waiting =
            new ConcurrentDictionary<int, (string, ResponseWaitHandle<JMessage>)>();

        public async Task<JMessage> SendWaitAsync(Func<JMessage, Task<bool>> send, JMessage message, int timeout)
        {
            using (var handle = ResponseWaitHandle<JMessage>.Create(message.SequenceNumber))
            {
                waiting[message.SequenceNumber] = (message.Action, handle);
                try
                {
                    if (await send(message).SuppressContextFlow() && await handle.WaitAsync(timeout).SuppressContextFlow())
                    {
                        return handle.Response;
                    }

                    return null;
                }
                finally
                {
                    waiting.TryRemove(message.SequenceNumber, out _);
                }
            }
        }

        /// <summary>
        /// A reply has its request's number as reference and the same action.
        /// </summary>
        public bool TrySetResponse(JMessage message)
        {
            if (message != null && waiting.TryGetValue(message.ReferenceSequenceNumber, out var request) && request.Action == message.Action)
            {
                request.Handle.SetResponse(message.ReferenceSequenceNumber, message);
                return true;
            }

            return false;
        }
    }
}
