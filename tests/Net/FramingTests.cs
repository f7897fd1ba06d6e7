using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VeltaLio.Net;
using Xunit;

namespace VeltaLio.Tests.Net
{
    public class FramingTests
    {
        [Theory]
        [InlineData(Frame.FrameA)]
        [InlineData(Frame.FrameB)]
        [InlineData(Frame.FrameZ)]
        public void FramerDeframesMessagesSplitAcrossReads(Frame frame)
        {
            var framer = frame.Create();
            var received = new List<byte[]>();
            framer.Deframed += (sender, data) => received.Add(data);
            var first = Encoding.UTF8.GetBytes("first message");
            var second = Encoding.UTF8.GetBytes("second");
            var stream = framer.FrameIt(first).Concat(framer.FrameIt(second)).ToArray();

            // Part of a header; the rest of the first frame with the start of the second; the end of the second.
            framer.Copy(stream, 0, 3);
            framer.Copy(stream, 3, stream.Length - 8);
            framer.Copy(stream, stream.Length - 5, 5);

            Assert.Equal(new[] { first, second }, received);
            Assert.True(framer.DeframeIt(framer.FrameIt(second), out var single));
            Assert.Equal(second, single);
        }

        [Theory]
        [InlineData(Frame.FrameA)]
        [InlineData(Frame.FrameB)]
        [InlineData(Frame.FrameZ)]
        public void DeframeItRefusesAFrameThatHasNotFullyArrived(Frame frame)
        {
            var framer = frame.Create();
            var whole = framer.FrameIt(Encoding.UTF8.GetBytes("first message"));

            Assert.False(framer.DeframeIt(whole.Take(10).ToArray(), out var part));
            Assert.Null(part);
        }

        [Fact]
        public async Task SocketClientSendsToAndReceivesFromALoopbackListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var accepted = listener.AcceptTcpClientAsync();
                using var client = new SocketClient(new FrameA());
                var received = new TaskCompletionSource<(byte[] Data, EndPoint From)>();
                client.Received += (sender, data, from) => received.TrySetResult((data, from));
                Assert.True(await client.ConnectAsync("127.0.0.1", port));
                client.Receive();

                using var peer = await accepted;
                var peerStream = peer.GetStream();
                Assert.True(await client.SendAsync(Encoding.ASCII.GetBytes("ping")));
                var framer = new FrameA();
                var buffer = new byte[64];
                var count = await peerStream.ReadAsync(buffer, 0, buffer.Length);
                Assert.True(framer.DeframeIt(buffer.Take(count).ToArray(), out var ping));
                Assert.Equal("ping", Encoding.ASCII.GetString(ping));

                var pong = framer.FrameIt(Encoding.ASCII.GetBytes("pong"));
                await peerStream.WriteAsync(pong, 0, pong.Length);
                var reply = await received.Task;
                Assert.Equal("pong", Encoding.ASCII.GetString(reply.Data));
                Assert.Equal(port, ((IPEndPoint)reply.From).Port);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
