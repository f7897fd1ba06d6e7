using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VeltaLio.Auth;
using VeltaLio.Channels;
using VeltaLio.Device;
using VeltaLio.Stubs.AnchorServer;
using VeltaLio.Stubs.SupportServer;
using VeltaLio.Tests.Config;
using VeltaLio.Tools;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Tools.RemoteShell.BearerMessages;
using Xunit;
using Shell = VeltaLio.Device.Tools.RemoteShell.RemoteShell;

namespace VeltaLio.Tests.RemoteShell
{
    public class RemoteShellTests : ConfigTest
    {
        private const string DevicePin = "2468";

        /// <summary>
        /// Shell output gathered until it holds the text looked for, or 20 s pass.
        /// </summary>
        private static string ReadOutputUntil(Func<TimeSpan, BearerMessage> next, string expected)
        {
            var output = new StringBuilder();
            var watch = Stopwatch.StartNew();
            BearerMessage msg;
            while (!output.ToString().Contains(expected) && (msg = next(TimeSpan.FromSeconds(20) - watch.Elapsed)) != null)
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

        private static ModalDialogResponse OnUserPrompt(object sender, UserPromptEventArgs e)
        {
            if (e.NotificationType == UserNotificationType.PinPrompt)
                AuthProperties.PIN = DevicePin;
            return ModalDialogResponse.Accept;
        }

        /// <summary>
        /// As a technician would: the agent's session on the stand-in, the console asks for the
        /// shell (the device user types the PIN), runs two commands and closes the tool.
        /// </summary>
        [Fact]
        public async Task ConsoleRunsCommandsInTheShellAndClosingTheToolEndsIt()
        {
            Shell.Register(null);
            using var server = new AnchorServer(0, new[] { "WindowSession" });
            var technician = new Technician(server.Sessions) { PinSource = challenge => DevicePin };
            var output = new BlockingCollection<BearerMessage>();
            server.Sessions.BearerReceived += (module, data) => output.Add(new RemoteShellBearerMessageProcessor().ProcessMessage(data));
            Authenticator.Instance.UserPrompt += OnUserPrompt;
            try
            {
                server.AddEnrollment("enrollment-1", "1357");
                var enrollment = new EnrollmentInfo { AnchorUrl = server.Url, Id = "enrollment-1", Pin = "1357", CryptoSuite = 2 };
                await new Enroller(enrollment, new AnchorClient()).EnrollAsync(new EnrollmentRequest { DeviceIdentifier = "device-1" }, false, null, new[] { ModuleIdentifiers.DevRemoteShell });
                var controller = new ToolsController(new DeviceObject(enrollment, new TestEnvironment()));
                Assert.True(await controller.ConnectAsync(0));
                for (int i = 0; i < 200 && controller.State != SessionManagerState.Open; i++)
                    await Task.Delay(100);

                Assert.Equal(SignalCode.ACK, (await technician.RequestToolAsync(ModuleIdentifiers.DevRemoteShell)).SignalCode);
                var console = Technician.ConsoleModule(ModuleIdentifiers.DevRemoteShell);
                await server.Sessions.SendBearerAsync(ModuleIdentifiers.DevRemoteShell, console, new ShellInput { Input = "echo hello $$" }.GetBytes());
                await server.Sessions.SendBearerAsync(ModuleIdentifiers.DevRemoteShell, console, new ShellInput { Input = "pwd" }.GetBytes());
                var home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                var lines = ReadOutputUntil(timeout => output.TryTake(out var msg, timeout) ? msg : null, home + "\n").Split('\n');

                Assert.StartsWith("hello ", lines[0]);
                Assert.Equal(home, lines[1]);
                var closed = new TaskCompletionSource<bool>();
                controller.SessionManager.ToolClosed += (s, e) => closed.TrySetResult(true);
                await technician.CloseToolAsync(ModuleIdentifiers.DevRemoteShell);
                // The tool is closed (and its consent reset in the settings) once ToolClosed is raised.
                Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(10000)));
                Assert.True(IsGone(int.Parse(lines[0].Substring(6))));
                // The session ends before the test's settings folder goes.
                await technician.DisconnectAsync();
                for (int i = 0; i < 50 && controller.State != SessionManagerState.NONE; i++)
                    await Task.Delay(100);
            }
            finally
            {
                Authenticator.Instance.UserPrompt -= OnUserPrompt;
            }
        }

        [Fact]
        public void WindowSizeReachesTheShellAndDisconnectEndsIt()
        {
            Shell.Register(null);
            var session = new ToolSession(ModuleIdentifiers.DevRemoteShell);
            using var tool = session.Tool;
            Action<BearerMessage> receive = session.Receive;

            receive(new SetWinSize { Rows = 40, Cols = 120 });
            receive(new ShellInput { Input = "echo $LINES $COLUMNS $$\r" });
            var words = ReadOutputUntil(timeout => session.Next<ShellOutput>((int)timeout.TotalMilliseconds), "\n").Split(' ');
            receive(new DisconnectRequest());

            Assert.Equal(new[] { "40", "120" }, words.Take(2));
            Assert.True(IsGone(int.Parse(words[2])));
            Assert.NotNull(session.Next<DisconnectRequest>());
        }
    }
}
