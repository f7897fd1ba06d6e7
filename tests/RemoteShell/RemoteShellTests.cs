using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Tools.RemoteShell.BearerMessages;
using Xunit;

namespace VeltaLio.Tests.RemoteShell
{
    public class RemoteShellTests
    {
        /// <summary>
        /// The session's side of a tool: it takes what the tool sends, as the link's frames decoded
        /// by the console.
        /// </summary>
        private class Manager : IClientToolManager
        {
            public readonly BlockingCollection<BearerMessage> Sent = new BlockingCollection<BearerMessage>();
            public string SessionHandle => "session";
            public ushort ModuleId => ModuleIdentifiers.DevRemoteShell;
            public bool IsActive => true;
            public bool IsTSRAuthentication => true;
            public IClientTool Tool => null;
            public Task<bool> SendAsync(BearerMessage msg)
            {
                Sent.Add(new RemoteShellBearerMessageProcessor().ProcessMessage(msg.GetBytes()));
                return Task.FromResult(true);
            }
            public Task<bool> SendSignalAsync(SignalMessage msg) => Task.FromResult(true);
            public Task<bool> RelaySignalAsync(SignalMessage msg) => Task.FromResult(true);
            public Task<bool> SendAlertCodeAsync(int alertCode) => Task.FromResult(true);
            public Task<bool> SendAlertCodeInMessageAsync(int alertCode) => Task.FromResult(true);
            public void Suspended() { }
            public void Dispose() { }
        }

        /// <summary>
        /// The tool as the session creates it: registered by the controller's call, made by the
        /// factory for the session's manager.
        /// </summary>
        private static IClientTool CreateTool(Manager manager)
        {
            Device.Tools.RemoteShell.RemoteShell.Register(null);
            var create = typeof(ClientToolFactory).GetMethod("CreateTool", BindingFlags.NonPublic | BindingFlags.Static);
            return (IClientTool)create.Invoke(null, new object[] { manager });
        }

        /// <summary>
        /// Hands the tool a message the way the link does: as a frame decoded by its own processor.
        /// </summary>
        private static void Receive(IClientTool tool, BearerMessage msg)
        {
            tool.OnMessageReceived(tool.CreateBearerMessageProcessor().ProcessMessage(msg.GetBytes()));
        }

        /// <summary>
        /// The shell output gathered until it holds the text looked for, or 20 s pass.
        /// </summary>
        private static string ReadOutputUntil(Manager manager, string expected)
        {
            var output = new StringBuilder();
            var watch = Stopwatch.StartNew();
            while (!output.ToString().Contains(expected) && manager.Sent.TryTake(out var msg, TimeSpan.FromSeconds(20) - watch.Elapsed))
            {
                if (msg is ShellOutput shellOutput)
                    output.Append(shellOutput.Output);
            }
            return output.ToString();
        }

        private static bool IsGone(int pid)
        {
            for (var i = 0; i < 50; i++)
            {
                try
                {
                    if (Process.GetProcessById(pid).HasExited)
                        return true;
                }
                catch (ArgumentException)
                {
                    return true;
                }
                Task.Delay(100).Wait();
            }
            return false;
        }

        [Fact]
        public void InputRunsInTheShellAndItsOutputComesBackWithTheWindowSize()
        {
            var manager = new Manager();
            using var tool = CreateTool(manager);
            Receive(tool, new SetWinSize { Rows = 40, Cols = 120 });
            Receive(tool, new ShellInput { Input = "echo hello $LINES $COLUMNS\r" });

            Assert.Contains("hello 40 120\n", ReadOutputUntil(manager, "hello 40 120\n"));
        }

        [Fact]
        public void DisconnectAndLinkCloseEndTheShellProcess()
        {
            var manager = new Manager();
            using var tool = CreateTool(manager);
            Receive(tool, new ShellInput { Input = "echo pid=$$" });
            var pid = int.Parse(ReadOutputUntil(manager, "\n").Split('=')[1]);

            Receive(tool, new DisconnectRequest());
            Assert.True(IsGone(pid));
            Assert.Contains(manager.Sent.GetConsumingEnumerable().Take(1), m => m is DisconnectRequest);

            // A new input starts a new shell; closing the link ends it as well.
            Receive(tool, new ShellInput { Input = "echo pid=$$" });
            var second = int.Parse(ReadOutputUntil(manager, "\n").Split('=')[1]);
            Assert.NotEqual(pid, second);
            tool.OnClose();
            Assert.True(IsGone(second));
        }
    }
}
