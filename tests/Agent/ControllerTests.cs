using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VeltaLio.Application.Agent;
using VeltaLio.Application.Agent.Services.RegistrationSync;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Auth;
using VeltaLio.Channels;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Configuration;
using VeltaLio.Configuration.Troubleshooting;
using VeltaLio.Device;
using VeltaLio.Device.Tools;
using VeltaLio.Diagnostics.Audit;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using VeltaLio.Stubs.AnchorServer;
using VeltaLio.Stubs.SupportServer;
using VeltaLio.Tools;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Windows.Net.Pipes;
using Xunit;
using ActionStatus = VeltaLio.Net.Pipes.ActionStatus;

namespace VeltaLio.Tests.Agent
{
    /// <summary>
    /// The device controller as the agent builds it (one per process, on its own enrollment record,
    /// anchor client and enroller), with the enrollment and support server stand-ins and a pipe
    /// client playing the user interface.
    /// </summary>
    public class ControllerTests : AgentTest, IDisposable, IClassFixture<ControllerTests.ControllerFixture>
    {
        /// <summary>
        /// The file manager's module id: the enrollment stand-in's access list allows it.
        /// </summary>
        private const ushort ToolId = 0x8006;
        private readonly AnchorServer server = new AnchorServer(0, new[] { "FileTransfer" });
        private readonly WindowsPipeClient ui = new WindowsPipeClient();
        private readonly BlockingCollection<JMessage> pushed = new BlockingCollection<JMessage>();

        public ControllerTests()
        {
            server.AddEnrollment("enrollment-1", "2468");
            // The user interface answers every prompt with the answer the test sets, and keeps
            // every push.
            ui.Received += async (s, message) =>
            {
                pushed.Add(message);
                if (Answer != null && message.Action.StartsWith("view."))
                {
                    var reply = message.CreateResponse();
                    reply.SetData(Answer(message));
                    await ui.SendAsync(reply);
                }
            };
            Assert.True(ui.Connect(".", Controller.PipeName, 5000));
            ui.Receive();
        }

        /// <summary>
        /// The user's answer to a prompt; null lets prompts go unanswered.
        /// </summary>
        private Func<JMessage, Tool> Answer { get; set; }

        private bool connected;

        private static TestController Controller { get; set; }

        private RegistrationInfo Registration => new RegistrationInfo
        {
            Server = server.Url, TenantId = "tenant-1", EmmId = "emm-1", EnrollmentId = "enrollment-1", EnrollmentPin = "2468", DeviceOwnership = 2
        };

        public void Dispose()
        {
            // The technician ends a session this test opened, so the agent does not reconnect to
            // the stopped server.
            if (connected)
                new Technician(server.Sessions).DisconnectAsync().Wait(10000);
            ui.Dispose();
            server.Dispose();
        }

        private JMessage WaitForPush(string action, Func<JMessage, bool> match = null)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (pushed.TryTake(out var message, deadline - DateTime.Now))
            {
                if (message.Action == action && (match == null || match(message)))
                    return message;
            }
            throw new TimeoutException(action);
        }

        /// <summary>
        /// Registers, connects and waits for the open session.
        /// </summary>
        private async Task ConnectAsync()
        {
            // The device user is at the device (on Linux sessions are unattended unless this is set).
            SettingsDataContainer.Local.SetValue("SupportAttendedMode", true);
            Assert.Equal(StatusResults.Success, (await Controller.RegisterAsync(Registration)).Status);
            connected = await Controller.Connect(new DeviceConnectModel(0, "correlation-1", "test"), 180000);
            Assert.True(connected);
            WaitForPush("sessionstate.changed", m => m.GetData<Tool>().ToolState == (int)SessionManagerState.Open);
        }

        [Fact]
        public async Task RegistrationWithoutServerFails()
        {
            var status = await Controller.RegisterAsync(new RegistrationInfo { EnrollmentId = "enrollment-1", EnrollmentPin = "2468" });

            Assert.Equal(StatusResults.Failure, status.Status);
            Assert.Empty(server.Devices);
        }

        [Fact]
        public async Task PromptsAreAnsweredByTheUserInterface()
        {
            await ConnectAsync();
            var technician = new Technician(server.Sessions) { PinSource = challenge => "1357" };
            Answer = prompt => new Tool { ModalDialogResponse = (int)ModalDialogResponse.Accept, Pin = prompt.Action == "view.pinprompt" ? "1357" : null };

            var accepted = await technician.RequestToolAsync(ToolId);

            Assert.Equal(SignalCode.ACK, accepted.SignalCode);
            WaitForPush("view.pinprompt");
            Assert.Equal(ToolId, WaitForPush("tool.created").GetData<Tool>().ToolId);
        }

        [Fact]
        public async Task DeniedPromptRefusesTheTool()
        {
            await ConnectAsync();
            var technician = new Technician(server.Sessions) { PinSource = challenge => "1357" };
            Answer = prompt => new Tool { ModalDialogResponse = (int)ModalDialogResponse.Deny };

            var refused = await technician.RequestToolAsync(ToolId);

            Assert.Equal(SignalCode.NAK, refused.SignalCode);
            Assert.Equal((ushort)AuthenticationResponseCode.Forbidden, refused.GetParameter<UINT_16>("AUTHENTICATE").Value.Data);
            Assert.Empty(Controller.GetMasterData().ConnectedTools);
        }

        [Fact]
        public async Task ClipboardDataWithoutRemoteControlIsDropped()
        {
            await Controller.SendClipboardData(new ClipboardData { PlainText = "text" });
        }

        [Fact]
        public async Task RegistrationSyncRegistersWhenHubAndAgentDiffer()
        {
            var trigger = new DefaultRegistrationSyncTrigger(720);
            new RegistrationSyncService(new HubProvider(Registration), new AssistRegistrationInfoProvider(Controller), trigger, Controller);

            await trigger.TriggerSync();

            Assert.True(Controller.IsEnrolled);
            Assert.Equal(server.Url, Controller.EnrollmentInfo.AnchorUrl);
            Assert.Single(server.Devices);
        }

        /// <summary>
        /// Builds the controller for the class's tests and, after them, takes it off the
        /// process-wide authenticator, so that other tests' prompts do not reach it.
        /// </summary>
        public class ControllerFixture : IDisposable
        {
            public ControllerFixture()
            {
                SettingsDataContainer.SetLocalContainer(Folder);
                TroubleshootingDataContainer.SetLocalContainer(Folder);
                var enrollmentInfo = new VeltaLio.Device.EnrollmentInfo();
                var anchorClient = new AnchorClient();
                Controller = new TestController(enrollmentInfo, new Enroller(enrollmentInfo, anchorClient), anchorClient);
                Controller.RegisterTools();
            }

            public void Dispose()
            {
                foreach (var field in typeof(Authenticator).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                {
                    var handlers = (Delegate)field.GetValue(Authenticator.Instance);
                    field.SetValue(Authenticator.Instance, handlers?.GetInvocationList().Where(d => d.Target != Controller).Aggregate((Delegate)null, Delegate.Combine));
                }
            }
        }

        private class HubProvider : IRegistrationInfoProvider
        {
            private readonly RegistrationInfo info;

            public HubProvider(RegistrationInfo info)
            {
                this.info = info;
            }

            public Task<(bool Success, RegistrationInfo Info)> TryGetRegistrationInfo(int timeoutMs = 3000) => Task.FromResult((true, info));
        }

        /// <summary>
        /// The agent's controller with its user interface on a pipe, as 027's is.
        /// </summary>
        private class TestController : DeviceController
        {
            private readonly WindowsPipeServer presentation = new WindowsPipeServer(false, true);
            private JPipeRemoteClient client;

            public TestController(IEnrollmentInfo enrollmentInfo, IEnroller enroller, IAnchorClient anchorClient)
                : base(enrollmentInfo, enroller, anchorClient)
            {
                presentation.ChannelConnected += (s, channel) =>
                {
                    channel.Receive();
                    client = channel;
                };
                presentation.Open(PipeName);
            }

            public string PipeName { get; } = "VeltaLio.Tests.Presentation." + Guid.NewGuid().ToString("N");

            protected override IChannelWaitable<JMessage> GetPresentationClient() => client;

            protected override async Task<IChannelWaitable<JMessage>> GetPresentationClientAsync(int timeout)
            {
                for (int waited = 0; client?.IsOpen != true && waited < timeout; waited += 100)
                    await Task.Delay(100);
                return client;
            }

            protected override ModalDialogResponse OnEligibilityPrompt(object sender, ushort e) => ModalDialogResponse.Denied;

            public override Task<bool> AcquirePushNotificationHandleAsync() => Task.FromResult(false);

            protected override void OnWhiteBoardEvent(WhiteboardInfo obj)
            {
            }

            protected override void OnLogHelperUpdateLogStatus(bool isDebugEnabled, string logEnableTime)
            {
            }

            protected override void OnAuditLogRecordEventForUI(EventRecord eventRecord)
            {
            }

            protected override void OnClipboardEventEvent(ClipboardDataObject obj)
            {
            }
        }
    }
}
