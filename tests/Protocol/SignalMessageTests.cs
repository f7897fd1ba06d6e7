using VeltaLio.Tools.Messages;
using Xunit;

namespace VeltaLio.Tests.Protocol
{
    public class SignalMessageTests
    {
        [Fact]
        public void ParsedMessageKeepsItsHeaderAndEveryTypedParameter()
        {
            var sent = new SignalMessage { SignalCode = SignalCode.TOOL_SVC_REQ, Source = 0x4106, Destination = 0x8000, RefSequenceNumber = 7 };
            sent.AddParameter(new SignalMessage.SignalParameter<STRING_ASCII>("URI", "tcp://127.0.0.1:1/x"));
            sent.AddParameter(new SignalMessage.SignalParameter<ARRAY_BYTE>("BOS", new ARRAY_BYTE { Data = new byte[] { 1, 2, 3 } }));
            sent.AddParameter(new SignalMessage.SignalParameter<UINT_16>("MODULEID", 0x8006));
            sent.AddParameter(new SignalMessage.SignalParameter<STRING_UNICODE>("MESSAGE_ID", "é-1"));

            var received = new SignalMessage();
            received.Parse(sent.GetBytes());

            Assert.Equal(sent.ToString(), received.ToString());
            Assert.Equal(sent.SequenceNumber, received.SequenceNumber);
            Assert.Equal("tcp://127.0.0.1:1/x", received.GetParameter<STRING_ASCII>("URI").Value.Data);
            Assert.Equal(new byte[] { 1, 2, 3 }, ((SignalMessage.SignalParameter<ARRAY_BYTE>)received.GetParameter("BOS")).Value.Data);
            Assert.Equal(0x8006, received.GetParameter<UINT_16>("MODULEID").Value.Data);
            Assert.Null(received.GetParameter<UINT_8>("MODULEID"));
        }

        [Fact]
        public void ResponseGoesBackToTheSenderAndRefersToTheRequest()
        {
            var request = new SignalMessage { SignalCode = SignalCode.AUTH, Source = 0x8000, Destination = 0 };
            var response = SignalMessage.CreateResponseFrom(request);

            Assert.NotEqual(request.SequenceNumber, response.SequenceNumber);
            Assert.Equal(request.SequenceNumber, response.RefSequenceNumber);
            Assert.Equal(0x8000, response.Destination);
            Assert.Equal(0, response.Source);
        }
    }
}
