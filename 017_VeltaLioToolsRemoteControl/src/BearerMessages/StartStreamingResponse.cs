/*
 * Builds the reply to a StartStreamingRequest as one status byte followed by the display
 * identifier. The constructor copies the identifier from the request, or uses 0 when the request
 * is null. Parsing reads the status first and then reads the identifier only if enough bytes
 * follow it.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class StartStreamingResponse : BearerResponseMessage
    {
        private readonly INT_32 displayId;
        public StartStreamingResponse(StartStreamingRequest req)
            : base(req)
        {
            this.displayId = new INT_32();
            this.displayId.Data = req?.DisplayId ?? 0;
        }
        public int DisplayId { get => this.displayId.Data; set => this.displayId.Data = value; }

        public ResponseCode Status { get; set; }
        protected override byte[] GetBearerResponseMsgBytes()
        {
            // The buffer holds one leading byte for Status plus the identifier's own DataLength.
            byte[] result = new byte[1 + this.displayId.DataLength];
            result[0] = (byte)this.Status;
            Buffer.BlockCopy(this.displayId.Convert(), 0, result, 1, this.displayId.DataLength);
            return result;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // The first byte is read without a length check, so an empty array throws
            // IndexOutOfRangeException.
            this.Status = (ResponseCode)data[0];
            // A body holding only the status byte leaves DisplayId at the value copied from the
            // request.
            if (data.Length >= 1 + this.displayId.DataLength)
            {
                this.displayId.Parse(data, 1);
            }                
        }
    }
}
