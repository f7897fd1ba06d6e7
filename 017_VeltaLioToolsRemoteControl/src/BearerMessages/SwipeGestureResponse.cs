/*
 * Answers a SwipeGestureRequest with one error-code byte followed by the display id, which the
 * constructor copies from the request (0 for a null request). ErrorCodes names the two values
 * used: 0x00 for OK and 0x80 for failure.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class SwipeGestureResponse : BearerResponseMessage
    {
        private readonly INT_32 displayId;
        public SwipeGestureResponse(SwipeGestureRequest req)
            : base(req)
        {
            this.displayId = new INT_32();
            this.displayId.Data = req?.DisplayId ?? 0;
        }

        public byte ErrorCode { get; set; }

        public int DisplayId { get => this.displayId.Data; set => this.displayId.Data = value; }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            // Byte 0 holds ErrorCode, and the display id's bytes start at offset 1.
            byte[] result = new byte[1 + this.displayId.DataLength];

            result[0] = this.ErrorCode;
            Buffer.BlockCopy(this.displayId.Convert(), 0, result, 1, this.displayId.DataLength);
            return result;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // An empty array throws here, because the first byte is read before any length check.
            this.ErrorCode = data[0];
            // A body holding only the error code keeps the display id copied from the request.
            if (data.Length >= 1 + this.displayId.DataLength)
            {
                this.displayId.Parse(data, 1);
            }
        }

        public static class ErrorCodes
        {
            public const byte OK = 0x00;
            public const byte Failed = 0x80;
        }
    }
}
