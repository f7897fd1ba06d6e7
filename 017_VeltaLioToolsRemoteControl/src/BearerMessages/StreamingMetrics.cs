/*
 * Packs streaming statistics into a fixed-order body: latency, then throughput, both unsigned
 * 32-bit, then frames per second as unsigned 16-bit. __GetBytes and __Parse walk the same running
 * index, so a change to the field order must be made in both. Create returns a filled instance
 * ready to send.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class StreamingMetrics : BearerPostMessage
    {
        private readonly UINT_32 latency = new UINT_32();
        public uint Latency { get => this.latency.Data; set => this.latency.Data = value;  }

        private readonly UINT_32 throughPut = new UINT_32();
        public uint ThroughPut { get => this.throughPut.Data; set => this.throughPut.Data = value; }

        private readonly UINT_16 framesPerSec = new UINT_16();
        /// <summary>
        /// The getter converts the UINT_16 wrapper itself to ushort, while the setter goes through
        /// .Data. Both paths touch the same wrapper.
        /// </summary>
        public ushort FramesPerSecond { get => (ushort)this.framesPerSec; set => this.framesPerSec.Data = value; }

        public StreamingMetrics() 
            : base() 
        {
            this.classID = 0x53;
        }

        protected override byte[] __GetBytes()
        {
            // The buffer size is the sum of the three lengths. Only the copy order below fixes the
            // wire layout, so the order of terms in this sum does not matter.
            byte[] bytes = new byte[this.throughPut.DataLength + this.latency.DataLength + this.framesPerSec.DataLength];
            Int32 index = 0;
            // Latency goes first even though throughput is listed first in the size calculation
            // and in Create's parameters.
            System.Buffer.BlockCopy(this.latency.Convert(), 0, bytes, index, this.latency.DataLength);
            index += this.latency.DataLength;
            System.Buffer.BlockCopy(this.throughPut.Convert(), 0, bytes, index, this.throughPut.DataLength);
            index += this.throughPut.DataLength;
            System.Buffer.BlockCopy(this.framesPerSec.Convert(), 0, bytes, index, this.framesPerSec.DataLength);
            return bytes;
        }

        protected override void __Parse(byte[] data)
        {
            Int32 index = 0;
            // Each field is parsed with its own DataLength at the running offset, which mirrors
            // the write order exactly.
            this.latency.Parse(data, index, this.latency.DataLength);
            index += this.latency.DataLength;
            this.throughPut.Parse(data, index, this.throughPut.DataLength);
            index += this.throughPut.DataLength;
            this.framesPerSec.Parse(data, index, this.framesPerSec.DataLength);
        }
        /// <summary>
        /// The parameter order here (throughput, latency, fps) differs from the wire order (latency
        /// first). The named initializers route each value to the right field.
        /// </summary>
        public static BearerMessage Create(uint throughput, uint latency, ushort framePerSecond)
        {
            return new StreamingMetrics
            {
                ThroughPut = throughput,
                Latency = latency,
                FramesPerSecond = framePerSecond
            };
        }
    }
}
