using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading.Tasks;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using VeltaLio.Windows.Net.Pipes;
using VeltaLio.WPF.WindowsClient.Helper;
using Xunit;

namespace VeltaLio.Tests.Wpf
{
    public class AgentIPCClientTests
    {
        /// <summary>
        /// The client window's link to the agent: it connects to the agent's presentation pipe (here a server in this
        /// process, as the agent opens it, without the agent's peer check), gets the agent's replies, and when the
        /// agent drops the pipe it connects again and raises Connected anew, so the window reads the agent's state again.
        /// </summary>
        [Fact]
        public async Task ConnectsToThePresentationPipeAndConnectsAgainWhenDropped()
        {
            var channels = new BlockingCollection<JPipeRemoteClient>();
            var connected = new BlockingCollection<WindowsPipeClient>();
            EventHandler onConnected = (sender, e) => connected.Add((WindowsPipeClient)sender);
            using (var agent = new WindowsPipeServer(false, true))
            {
                agent.ChannelConnected += (sender, channel) =>
                {
                    channel.Received += async (s, message) =>
                    {
                        var reply = message.CreateResponse();
                        reply.SetData(new ActionStatus { Status = StatusResults.Success });
                        await channel.SendAsync(reply);
                    };
                    channel.Receive();
                    channels.Add(channel);
                };
                agent.Open(PipeName);
                AgentIPCClient.Connected += onConnected;
                try
                {
                    await AgentIPCClient.Start();
                    Assert.True(connected.TryTake(out var first, 5000));
                    var reply = await AgentIPCClient.SendWaitAsync(new JMessage { Action = "launchui" }, 5000);
                    Assert.Equal(StatusResults.Success, reply.GetData<ActionStatus>().Status);

                    channels.Take().Disconnect();
                    Assert.True(connected.TryTake(out var second, 10000));
                    Assert.NotSame(first, second);
                    reply = await AgentIPCClient.SendWaitAsync(new JMessage { Action = "launchui" }, 5000);
                    Assert.Equal(StatusResults.Success, reply.GetData<ActionStatus>().Status);
                }
                finally
                {
                    AgentIPCClient.Connected -= onConnected;
                    AgentIPCClient.Stop();
                }
            }
        }

        /// <summary>
        /// Stop ends the link for good: the client neither connects again nor sends on the stopped pipe.
        /// </summary>
        [Fact]
        public async Task StoppedClientDoesNotConnectAgain()
        {
            var connected = new BlockingCollection<WindowsPipeClient>();
            EventHandler onConnected = (sender, e) => connected.Add((WindowsPipeClient)sender);
            using (var agent = new WindowsPipeServer(false, true))
            {
                agent.ChannelConnected += (sender, channel) => channel.Receive();
                agent.Open(PipeName);
                TakeWaitingConnect();
                AgentIPCClient.Connected += onConnected;
                try
                {
                    await AgentIPCClient.Start();
                    Assert.True(connected.TryTake(out _, 5000));

                    AgentIPCClient.Stop();
                    Assert.False(connected.TryTake(out _, 3000));
                    Assert.False(AgentIPCClient.IsConnected);
                    Assert.Null(await AgentIPCClient.SendWaitAsync(new JMessage { Action = "launchui" }, 1000));
                }
                finally
                {
                    AgentIPCClient.Connected -= onConnected;
                    AgentIPCClient.Stop();
                }
            }
            TakeWaitingConnect();
        }

        private const string PipeName = "VeltaLio.IPC.Windows.Agent.Presentation.Server";

        /// <summary>
        /// Under Mono a disposed pipe server's last pending accept still takes the next connection to that name; one
        /// plain connection uses it up, so the next server gets the client.
        /// </summary>
        private static void TakeWaitingConnect()
        {
            using (var pipe = new NamedPipeClientStream(".", PipeName))
            {
                pipe.Connect(3000);
            }
        }
    }
}
