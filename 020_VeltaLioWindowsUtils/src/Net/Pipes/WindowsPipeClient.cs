using System.Threading.Tasks;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;

namespace VeltaLio.Windows.Net.Pipes
{
    /// <summary>
    /// The client of a WindowsPipeServer: JMessages as JSON in FrameZ frames, and SendWaitAsync
    /// for a request and its reply.
    /// </summary>
    public class WindowsPipeClient : PipeClient<JMessage>, IChannelWaitable<JMessage>
    {
        private readonly JMessageReplies replies = new JMessageReplies();

        public WindowsPipeClient()
            : base(Frame.FrameZ.Create(), JPipeRemoteClient.Serialize, JPipeRemoteClient.Deserialize)
        {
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
}
