/*
 * Creates a client channel for a Channel value, giving it a new framer built from the Frame
 * argument (FrameA by default); other channel types throw NotImplementedException.
 */
namespace VeltaLio.Net
{
    using System;
    using VeltaLio.Net.Pipes;

    public static class Channels
    {
        public static ClientChannel GetClientChannel(Channel type, Frame frame = Frame.FrameA)
        {
            switch (type)
            {
                case Channel.STcp:
                    return new SecureTcpClient(frame.Create());
                case Channel.NamedPipe:
                    return new PipeClient(frame.Create());
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }
    }
}
