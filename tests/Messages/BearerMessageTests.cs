using System;
using System.Linq;
using VeltaLio.Tools.FileManager.BearerMessages;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using Xunit;
using Shell = VeltaLio.Tools.RemoteShell.BearerMessages;
using RcFeatureCapabilityRequest = VeltaLio.Tools.RemoteControl.BearerMessages.FeatureCapabilityRequest;
using RcFeatureCapabilityResponse = VeltaLio.Tools.RemoteControl.BearerMessages.FeatureCapabilityResponse;

namespace VeltaLio.Tests.Messages
{
    public class BearerMessageTests
    {
        private static T RoundTrip<T>(IBearerMessageProcessor processor, BearerMessage msg) where T : BearerMessage
        {
            var decoded = Assert.IsType<T>(processor.ProcessMessage(msg.GetBytes()));
            Assert.Equal(msg.ClassID, decoded.ClassID);
            Assert.Equal(msg.SequenceNumber, decoded.SequenceNumber);
            return decoded;
        }

        [Fact]
        public void FileManagerListRequestAndResponseDecodeThroughTheProcessor()
        {
            var processor = new FileManagerBearerMessageProcessor();
            var request = new ListRequest { FullPath = "/home/user/Documents" };
            Assert.Equal("/home/user/Documents", RoundTrip<ListRequest>(processor, request).FullPath);

            var response = new ListResponse(request) { CommandResponse = FileOperationStatus.Success, Message = "ok" };
            response.AddFile(new _File { Name = "a.txt", FileType = FileTypeEnum.File, Size = 42 });
            response.AddFile(new _File { Name = "sub", FileType = FileTypeEnum.Folder });

            var decoded = RoundTrip<ListResponse>(processor, response);
            Assert.Equal(FileOperationStatus.Success, decoded.CommandResponse);
            Assert.Equal("ok", decoded.Message);
            Assert.Equal(new[] { "a.txt", "sub" }, decoded.Files.Select(f => f.Name));
            Assert.Equal(42, decoded.Files[0].Size);
            Assert.Equal(FileTypeEnum.Folder, decoded.Files[1].FileType);
        }

        [Fact]
        public void RemoteShellAuthenticate1_1RequestAndResponseDecodeThroughTheProcessor()
        {
            var processor = new Shell.RemoteShellBearerMessageProcessor();
            var identity = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            var challenge = Enumerable.Range(100, 20).Select(i => (byte)i).ToArray();
            var request = new Shell.Authenticate1_1Request();
            request.aIdentity.Data = identity;
            request.aChallenge.Data = challenge;

            var decodedRequest = RoundTrip<Shell.Authenticate1_1Request>(processor, request);
            Assert.Equal(identity, decodedRequest.aIdentity.Data);
            Assert.Equal(challenge, decodedRequest.aChallenge.Data);

            var response = new Shell.Authenticate1_1Response(request);
            response.aIdentity.Data = identity;
            response.aChallenge.Data = challenge;
            response.ResponseCode.Data = Shell.Authenticate1_1ResponseCode.DENIED;
            var decodedResponse = RoundTrip<Shell.Authenticate1_1Response>(processor, response);
            Assert.Equal(Shell.Authenticate1_1ResponseCode.DENIED, decodedResponse.ResponseCode.Data);
            Assert.Equal(challenge, decodedResponse.aChallenge.Data);
        }

        [Theory]
        [InlineData(CompressionAlgorithm.None)]
        [InlineData(CompressionAlgorithm.GZip)]
        public void RemoteControlSecurityPolicyRequestAndAclResponseDecodeThroughTheProcessor(CompressionAlgorithm algorithm)
        {
            var processor = new RemoteControlBearerMessageProcessor();
            var request = new SecurityPolicyRequest { CompressionAlgorithm = algorithm, SecurityPolicyXml = "<policy name=\"é\"/>" };
            var decodedRequest = RoundTrip<SecurityPolicyRequest>(processor, request);
            Assert.Equal(algorithm, decodedRequest.CompressionAlgorithm);
            Assert.Equal("<policy name=\"é\"/>", decodedRequest.SecurityPolicyXml);

            var response = new AclResponse(new AclRequest()) { IsAclNetworkControlled = true };
            response.RemoteControlElement.AllowKeyPress = true;
            response.ApplicationControlElement.EnableApplicationRestriction = true;
            response.ApplicationControlElement.AddApplication("notepad.exe");
            response.ApplicationControlElement.AddApplication("calc.exe");

            var decoded = RoundTrip<AclResponse>(processor, response);
            Assert.True(decoded.IsAclNetworkControlled);
            Assert.True(decoded.RemoteControlElement.AllowKeyPress);
            Assert.False(decoded.RemoteControlElement.AllowScreenTap);
            Assert.True(decoded.ApplicationControlElement.EnableApplicationRestriction);
            Assert.Equal(new[] { "notepad.exe", "calc.exe" }, decoded.ApplicationControlElement.ApplicationList);
        }

        [Fact]
        public void RemoteControlPostsDecodeThroughTheProcessor()
        {
            var processor = new RemoteControlBearerMessageProcessor();
            var mouse = new MouseEventPost { DisplayId = 1, Event = MouseEventType.Wheel, X = 640, Y = -5, Data = -120, TimeOffset = 3000000000 };
            var decodedMouse = RoundTrip<MouseEventPost>(processor, mouse);
            Assert.Equal(MouseEventType.Wheel, decodedMouse.Event);
            Assert.Equal((1, 640, -5, -120, 3000000000u), (decodedMouse.DisplayId, decodedMouse.X, decodedMouse.Y, decodedMouse.Data, decodedMouse.TimeOffset));

            var frame = new ImageFramePost { FrameId = 7, DisplayId = 1, Encoding = ImgEncoding.PNG, Width = 2, Height = 3, Image = new byte[] { 0x89, 0x50, 0x4E, 0x47 } };
            var decodedFrame = RoundTrip<ImageFramePost>(processor, frame);
            Assert.Equal((7, ImgEncoding.PNG, 2, 3), (decodedFrame.FrameId, decodedFrame.Encoding, decodedFrame.Width, decodedFrame.Height));
            Assert.Equal(frame.Image, decodedFrame.Image);

            var capabilities = new FeatureCapabilityPost();
            capabilities.capabilityList.Data = "clipboard=1,keys=LSK,RSK";
            Assert.Equal("clipboard=1,keys=LSK,RSK", RoundTrip<FeatureCapabilityPost>(processor, capabilities).capabilityList.Data);
        }

        [Fact]
        public void ResponseBuiltFromARequestCarriesItsClassIdAndSequenceNumber()
        {
            var request = new RcFeatureCapabilityRequest();
            var frame = new RcFeatureCapabilityResponse(request).GetBytes();

            Assert.Equal((byte)RemoteControlClassID.FEATURE_CAPABILITY, frame[3]);
            Assert.Equal((byte)BearerMsgType.RESPONSE, frame[2]);
            Assert.Equal(request.SequenceNumber, (ushort)(frame[0] << 8 | frame[1]));
        }

        [Fact]
        public void ProcessorsRefuseShortFramesUnknownClassesAndWrongTypes()
        {
            IBearerMessageProcessor[] processors =
            {
                new FileManagerBearerMessageProcessor(),
                new Shell.RemoteShellBearerMessageProcessor(),
                new RemoteControlBearerMessageProcessor(),
            };
            foreach (var processor in processors)
            {
                Assert.Null(processor.ProcessMessage(new byte[] { 0, 1, (byte)BearerMsgType.REQUEST }));
                Assert.Null(processor.ProcessMessage(new byte[] { 0, 1, (byte)BearerMsgType.REQUEST, 0xC8 }));
            }
            // Disconnect is a post only: a request of that class is refused.
            Assert.Null(processors[1].ProcessMessage(new byte[] { 0, 1, (byte)BearerMsgType.REQUEST, (byte)Shell.RemoteShellClassID.DISCONNECT_REQUEST }));
            Assert.Throws<ArgumentException>(() => new ListRequest().Parse(new byte[3]));
        }
    }
}
