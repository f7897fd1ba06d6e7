/*
 * Replies to a VirtualKeyRequest with a single error-code byte. ErrorCodes names 0x00 as OK and
 * 0x80 as failure.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class VirtualKeyResponse : BearerResponseMessage
    {
        public VirtualKeyResponse(VirtualKeyRequest req)
            : base(req)
        {
        }

        public byte ErrorCode { get; set; }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            // The body is always exactly one byte.
            return new byte[] { this.ErrorCode };
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // An empty array throws here, because the first byte is read with no length check.
            this.ErrorCode = data[0];
        }

        public static class ErrorCodes {
            public const byte OK = 0x00;
            public const byte Failed = 0x80;
        }
    }
}
