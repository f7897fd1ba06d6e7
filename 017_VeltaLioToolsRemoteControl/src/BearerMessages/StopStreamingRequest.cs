/*
 * Carries one signed 32-bit display identifier as the entire body of a streaming-stop request. The
 * class id 0x01 is what sets it apart from the start request, which uses the same layout.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class StopStreamingRequest : BearerRequestMessage
    {
        private readonly INT_32 displayId;
        public StopStreamingRequest()
            : base()
        {
            this.classID = 0x01;
            this.displayId = new INT_32();
        }
        public int DisplayId { get => this.displayId.Data; set => this.displayId.Data = value; }

        protected override byte[] __GetBytes()
        {
            return this.displayId.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            // A null or too-short body leaves DisplayId at its prior value instead of throwing.
            if (data?.Length >= this.displayId.DataLength)
            {
                this.displayId.Parse(data, 0);
            }
        }
    }
}
