using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VeltaLio.Auth;
using VeltaLio.Channels;
using VeltaLio.Device;
using VeltaLio.Stubs.AnchorServer;
using VeltaLio.Stubs.SupportServer;
using VeltaLio.Tests.Config;
using VeltaLio.Tools;
using VeltaLio.Tools.FileManager.BearerMessages;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using Xunit;
using FileManagerTool = VeltaLio.Device.Tools.FileManager.FileManager;

namespace VeltaLio.Tests.Protocol
{
    /// <summary>
    /// Sessions as the agent's controller opens them: a handle from the enrollment stand-in, the session on its
    /// support server, the console playing the technician and the prompt handler playing the device user, who types
    /// the PIN the technician reads out.
    /// </summary>
    public class SessionTests : ConfigTest, IDisposable
    {
        private const ushort ToolId = 0x8006;
        private const string DevicePin = "2468";
        private readonly AnchorServer server = new AnchorServer(0, new[] { "FileTransfer" });
        private readonly Technician technician;
        private ToolsController controller;

        public SessionTests()
        {
            FileManagerTool.Register(() => null);
            technician = new Technician(server.Sessions);
            Authenticator.Instance.UserPrompt += OnUserPrompt;
        }

        public new void Dispose()
        {
            Authenticator.Instance.UserPrompt -= OnUserPrompt;
            // The technician ends the session, so the agent does not reconnect to the stopped server.
            if (controller != null && controller.State != SessionManagerState.NONE)
                EndSessionAsync().Wait();
            server.Dispose();
            base.Dispose();
        }

        private ModalDialogResponse OnUserPrompt(object sender, UserPromptEventArgs e)
        {
            if (e.NotificationType == UserNotificationType.PinPrompt)
                AuthProperties.PIN = DevicePin;
            return ModalDialogResponse.Accept;
        }

        private async Task ConnectAsync()
        {
            server.AddEnrollment("enrollment-1", "1357");
            var enrollment = new EnrollmentInfo { AnchorUrl = server.Url, Id = "enrollment-1", Pin = "1357", CryptoSuite = 2 };
            await new Enroller(enrollment, new AnchorClient()).EnrollAsync(new EnrollmentRequest { DeviceIdentifier = "device-1" }, false, null, new[] { ToolId });
            controller = new ToolsController(new DeviceObject(enrollment, new TestEnvironment()));
            var open = new TaskCompletionSource<bool>();
            controller.SessionManager.StateChanged += (s, e) =>
            {
                if (controller.State == SessionManagerState.Open)
                    open.TrySetResult(true);
            };

            Assert.True(await controller.ConnectAsync(0));
            Assert.Same(open.Task, await Task.WhenAny(open.Task, Task.Delay(20000)));
        }

        private async Task EndSessionAsync()
        {
            await technician.DisconnectAsync();
            for (int i = 0; i < 50 && controller.State != SessionManagerState.NONE; i++)
                await Task.Delay(100);
        }

        [Fact]
        public async Task ToolRequestCreatesTheToolAndItsBearerRequestsReachIt()
        {
            await ConnectAsync();
            var created = new TaskCompletionSource<ToolEventArgs>();
            controller.SessionManager.ToolCreated += (s, e) => created.TrySetResult(e);
            technician.PinSource = challenge => DevicePin;

            var accepted = await technician.RequestToolAsync(ToolId);
            var reply = await technician.SendAsync(ToolId, new ListRequest { FullPath = "/tmp" });

            Assert.Equal(SignalCode.ACK, accepted.SignalCode);
            Assert.Equal(ToolId, (await created.Task).ModuleId);
            Assert.Equal(FileOperationStatus.Success, Assert.IsType<ListResponse>(reply).CommandResponse);
            Assert.Contains(ToolId, controller.GetConnectedTools());

            // The technician ends the session.
            await EndSessionAsync();
            Assert.Equal(SessionManagerState.NONE, controller.State);
        }

        [Fact]
        public async Task WrongPinAndUnknownModuleAreRefused()
        {
            await ConnectAsync();
            var pins = new Queue<string>(new[] { "0000" });
            technician.PinSource = challenge => pins.Count > 0 ? pins.Dequeue() : null;

            var challengedAgain = await technician.RequestToolAsync(ToolId);
            var unknown = await technician.RequestToolAsync(0x80EE);

            Assert.Equal(SignalCode.ALERT, challengedAgain.SignalCode);
            Assert.True(challengedAgain.ContainsParameter("AUTHENTICATE"));
            Assert.Empty(controller.GetConnectedTools());
            Assert.Equal(SignalCode.NAK, unknown.SignalCode);
            Assert.Equal(0x80EE, unknown.GetParameter<UINT_16>("MODULENOTFOUND").Value.Data);
        }
    }
}
