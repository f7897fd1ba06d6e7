/*
 * Answers an ApplyCapabilityRequest with a one-byte body holding an ApplyCapabilityResponseCode
 * cast to and from the stored byte; parsing reads only the first byte, so an empty body throws
 * IndexOutOfRangeException.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class ApplyCapabilityResponse : BearerResponseMessage
    {
        private UINT_8 responseCode;

        public ApplyCapabilityResponse(ApplyCapabilityRequest req)
            : base(req)
        {
            this.responseCode = new UINT_8();
        }

        public ApplyCapabilityResponseCode ResponseCode
        {
            get { return (ApplyCapabilityResponseCode)responseCode.Data; }
            set { responseCode.Data = (byte)value; }
        }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            return new byte[] { this.responseCode.Data };
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            this.responseCode.Data = data[0];
        }
    }
}
