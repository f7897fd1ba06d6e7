using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using VeltaLio.Windows.Net.Pipes;
using Xunit;

namespace VeltaLio.Tests.Net
{
    public class PipeTests
    {
        private static string NewPipeName() => "VeltaLio.Tests." + Guid.NewGuid().ToString("N");

        [Fact]
        public async Task RequestsAndRepliesTravelBothWaysBetweenServerAndClient()
        {
            var pipeName = NewPipeName();
            var connected = new TaskCompletionSource<JPipeRemoteClient>();
            using var server = new WindowsPipeServer(false, true);
            server.ChannelConnected += (sender, channel) =>
            {
                channel.Received += async (s, message) =>
                {
                    var reply = message.CreateResponse();
                    reply.SetData(new EnrollmentInfo { AnchorUrl = "https://anchor.test", IsEnrolled = true });
                    await channel.SendAsync(reply);
                };
                channel.Receive();
                connected.TrySetResult(channel);
            };
            server.Open(pipeName);

            using var client = new WindowsPipeClient();
            client.Received += async (s, message) =>
            {
                var reply = message.CreateResponse();
                reply.SetData(new EnrollmentInfo { TenantId = "from-client" });
                await client.SendAsync(reply);
            };
            Assert.True(client.Connect(".", pipeName, 3000));
            client.Receive();

            var answer = await client.SendWaitAsync(new JMessage { Action = "enrollmentinfo" }, 5000);
            Assert.Equal("https://anchor.test", answer.GetData<EnrollmentInfo>().AnchorUrl);

            var remote = await connected.Task;
            var prompt = new JMessage { Action = "view.ui.proxy" };
            var response = await remote.SendWaitAsync(prompt, 5000);
            Assert.Equal(prompt.SequenceNumber, response.ReferenceSequenceNumber);
            Assert.Equal("from-client", response.GetData<EnrollmentInfo>().TenantId);
        }

        [Fact]
        public void AReplyThatArrivesBeforeTheWaitIsNotLost()
        {
            using var handle = ResponseWaitHandle<JMessage>.Create(7);
            var reply = new JMessage { Action = "enrollmentinfo" };
            handle.SetResponse(7, reply);

            Assert.True(handle.Wait(200));
            Assert.Same(reply, handle.Response);
        }

        [Fact]
        public async Task PeerCheckFindsTheClientProgramAndRefusesItUnlessSignedLikeTheAgent()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Process peer = null;
            try
            {
                var agent = Sign(folder, "agent.exe", "VeltaLio Test");
                var client = Sign(folder, "client.exe", "VeltaLio Test");
                var foreign = Sign(folder, "foreign.exe", "Someone Else");
                var unsigned = Path.Combine(folder, "unsigned.exe");
                File.Copy(typeof(JMessage).Assembly.Location, unsigned);

                Assert.True(WindowsPipeAuthentication.VerifyFileSignature(new FileInfo(agent), new FileInfo(client)));
                Assert.False(WindowsPipeAuthentication.VerifyFileSignature(new FileInfo(agent), new FileInfo(foreign)));
                Assert.False(WindowsPipeAuthentication.VerifyFileSignature(new FileInfo(agent), new FileInfo(unsigned)));

                // Another managed program connects to the agent's pipe: the check finds that program, which is not signed.
                var pipeName = NewPipeName();
                var paths = new TaskCompletionSource<(string Client, string Server)>();
                using var server = new WindowsPipeServer(true, false);
                server.ChannelConnected += (sender, channel) => paths.TrySetResult((
                    WindowsPipeAuthentication.GetClientExecutablePath(channel.NamedPipeServer.SafePipeHandle),
                    WindowsPipeAuthentication.GetServerExecutablePath(channel.NamedPipeServer.SafePipeHandle)));
                server.Open(pipeName);

                peer = Process.Start(new ProcessStartInfo("csharp",
                    $"-e \"var c = new System.IO.Pipes.NamedPipeClientStream(\\\".\\\", \\\"{pipeName}\\\"); c.Connect(10000); System.Threading.Thread.Sleep(10000);\"")
                { UseShellExecute = false });
                Assert.Same(paths.Task, await Task.WhenAny(paths.Task, Task.Delay(15000)));
                var (clientPath, serverPath) = await paths.Task;
                Assert.Equal("csharp.exe", Path.GetFileName(clientPath));
                Assert.True(File.Exists(serverPath), serverPath);
                Assert.False(WindowsPipeAuthentication.VerifyFileSignature(new FileInfo(agent), new FileInfo(clientPath)));
            }
            finally
            {
                if (peer != null && !peer.HasExited)
                {
                    peer.Kill();
                }

                peer?.Dispose();

                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A copy of the library signed with a test certificate made for the given name (Mono's makecert and signcode).
        /// </summary>
        private static string Sign(string folder, string fileName, string signer)
        {
            var file = Path.Combine(folder, fileName);
            File.Copy(typeof(JMessage).Assembly.Location, file);
            var key = Path.Combine(folder, signer + ".pvk");
            var cer = Path.Combine(folder, signer + ".cer");
            var spc = Path.Combine(folder, signer + ".spc");
            if (!File.Exists(spc))
            {
                Run("makecert", $"-n \"CN={signer}\" -sv \"{key}\" \"{cer}\"");
                Run("cert2spc", $"\"{cer}\" \"{spc}\"");
            }

            Run("signcode", $"-spc \"{spc}\" -v \"{key}\" \"{file}\"");
            return file;
        }

        private static void Run(string program, string arguments)
        {
            using var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
