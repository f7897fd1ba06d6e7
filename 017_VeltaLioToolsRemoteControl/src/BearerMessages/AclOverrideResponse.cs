/*
 * Answers an AclOverrideRequest, built from that request, with a one-byte body holding the
 * ResponseCode; parsing reads only the first byte, so an empty body throws
 * IndexOutOfRangeException.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class AclOverrideResponse : BearerResponseMessage
    {
        public AclOverrideResponse(AclOverrideRequest req)
            : base(req)
        {
        }

        public ResponseCode Status
        {
            get;
            set;
        }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            return new byte[] { (byte)Status };
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            Status = (ResponseCode)data[0];
        }
    }
}
