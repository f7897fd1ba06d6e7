using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VeltaLio.Auth;
using VeltaLio.Channels;
using VeltaLio.Device;
using VeltaLio.Device.Sys;
using VeltaLio.Stubs.AnchorServer;
using VeltaLio.Stubs.SupportServer;
using VeltaLio.Tests.Config;
using VeltaLio.Tools;
using VeltaLio.Tools.FileManager.BearerMessages;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using Xunit;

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
        private static TestTool lastTool;
        private readonly AnchorServer server = new AnchorServer(0, new[] { "FileTransfer" });
        private readonly Technician technician;
        private ToolsController controller;

        static SessionTests()
        {
            ClientToolFactory.Register(ToolId, manager => lastTool = new TestTool(manager));
        }

        public SessionTests()
        {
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
        public async Task SessionOpensOnAHandleFromTheEnrollmentServer()
        {
            await ConnectAsync();
            Assert.StartsWith("tcp://127.0.0.1:", ClientPolicyInformation.SessionHandle);

            await EndSessionAsync();
            Assert.Equal(SessionManagerState.NONE, controller.State);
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
            Assert.Equal("/tmp", ((ListRequest)lastTool.Received).FullPath);
            Assert.IsType<ListResponse>(reply);
            Assert.Contains(ToolId, controller.GetConnectedTools());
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

        [Fact]
        public async Task ChatGoesBothWays()
        {
            await ConnectAsync();
            var heard = new TaskCompletionSource<SignalMessage>();
            controller.SessionManager.SessionMessageReceived += (s, m) => heard.TrySetResult(m);
            var fromDevice = new TaskCompletionSource<SignalMessage>();
            server.Sessions.SignalReceived += m =>
            {
                if (m.SignalCode == SignalCode.SESSION_CHAT && m.GetParameter<UINT_16>("MESSAGE_TYPE")?.Value.Data == (ushort)ChatType.Plaintext)
                    fromDevice.TrySetResult(m);
            };

            var acknowledged = await technician.ChatAsync("hello");
            var chat = new SignalMessage { SignalCode = SignalCode.SESSION_CHAT };
            chat.AddParameter(new SignalMessage.SignalParameter<UINT_16>("MESSAGE_TYPE", (ushort)ChatType.Plaintext));
            chat.AddParameter(new SignalMessage.SignalParameter<ARRAY_RAWBYTE>("PAYLOAD", Encoding.UTF8.GetBytes("hi")));
            await controller.SessionManager.SendChatMessageAsync(chat);

            Assert.Equal((ushort)SessionMessageType.ACKNOWLEDGEMENT, acknowledged.GetParameter<UINT_16>("MESSAGE_TYPE").Value.Data);
            Assert.Equal("hello", Encoding.UTF8.GetString(heard.Task.Result.GetParameter<ARRAY_RAWBYTE>("PAYLOAD").Value.Data));
            Assert.Same(fromDevice.Task, await Task.WhenAny(fromDevice.Task, Task.Delay(5000)));
            Assert.Equal("hi", Encoding.UTF8.GetString(fromDevice.Task.Result.GetParameter<ARRAY_RAWBYTE>("PAYLOAD").Value.Data));
        }

        private class TestTool : IClientTool
        {
            private readonly IClientToolManager manager;

            public TestTool(IClientToolManager manager)
            {
                this.manager = manager;
            }

            public BearerMessage Received { get; private set; }

            public event EventHandler<NotifyEventArgs> Event;
            public event EventHandler StateChanged;
            public string SessionHandle => manager.SessionHandle;
            public ushort ModuleId => manager.ModuleId;
            public bool IsActive => manager.IsActive;
            public IBearerMessageProcessor CreateBearerMessageProcessor() => new FileManagerBearerMessageProcessor();

            public void OnMessageReceived(BearerMessage msg)
            {
                Received = msg;
                _ = manager.SendAsync(new ListResponse((ListRequest)msg));
            }

            public Task<bool> SendAlertAsync(int alertCode) => manager.SendAlertCodeAsync(alertCode);
            public Task<bool> SendSignalAsync(SignalMessage signalMessage) => manager.SendSignalAsync(signalMessage);
            public Task DisconnectAsync() => Task.CompletedTask;
            public void OnLinkDown() { }
            public void OnLinkUp() { }
            public void OnClose() { }
            public void Dispose() { }
        }

        private class TestEnvironment : IEnvironment, ISystemInformation
        {
            public ISystemInformation SystemInformation => this;
            public IMemory Memory => null;
            public INetworkInformation NetworkInformation => null;
            public IDisplayInformation DisplayInformation => null;
            public IUser User => null;
            public IDevices Devices => null;
            public DeviceReachability Reachability => DeviceReachability.Internet;
            public IDiskEncryption DiskEncryption => null;
            public string Identifier { get; set; } = "device-1";
            public string Name => "device";
            public string OperatingSystem => "Linux";
            public string SystemArchitecture => "64-bit";
            public string OperatingSystemVersion => "1";
            public string OperatingSystemKernelVersion => "1";
            public string Manufacturer => "maker";
            public string Model => "model";
            public string FirmwareVersion => "1";
            public string HardwareVersion => "1";
            public string ApplicationName => "agent";
            public string ApplicationVersion => "1";
            public string Culture => "en-US";
        }
    }
}
