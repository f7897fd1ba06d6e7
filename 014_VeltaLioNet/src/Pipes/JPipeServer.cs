using System.IO.Pipes;

namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// A pipe server whose clients exchange JMessages as JSON in FrameZ frames.
    /// </summary>
    public class JPipeServer : PipeServer<JPipeRemoteClient>
    {
        public JPipeServer() : base(Frame.FrameZ)
        {
        }

        protected override void OnChannelConnected(NamedPipeServerStream namedPipeServerStream)
        {
            OnChannelConnected(new JPipeRemoteClient(Name, namedPipeServerStream, channelsFrame.Create()));
        }
    }
}
