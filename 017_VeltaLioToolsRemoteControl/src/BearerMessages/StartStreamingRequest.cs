/*
 * Carries one signed 32-bit display identifier as the entire body of a streaming-start request.
 * __GetBytes emits only that integer's bytes, and __Parse reads them back from offset 0.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class StartStreamingRequest : BearerRequestMessage
    {
        private readonly INT_32 displayId;
        public StartStreamingRequest()
            : base()
        {
            this.classID = 0x00;
            this.displayId = new INT_32();
        }
        public int DisplayId { get => this.displayId.Data; set => this.displayId.Data = value; }

        protected override byte[] __GetBytes()
        {
            return this.displayId.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            // A null array makes the lifted comparison false, as does one shorter than the
            // integer, so DisplayId keeps its prior value instead of throwing.
            if (data?.Length >= this.displayId.DataLength)
            {
                this.displayId.Parse(data, 0);
            }
        }
    }
}
