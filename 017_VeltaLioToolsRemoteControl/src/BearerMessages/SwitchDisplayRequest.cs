/*
 * Requests a switch to another display. The whole body is a single Device byte, and a null or
 * empty body parses as device 0.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class SwitchDisplayRequest : BearerRequestMessage
    {
        public SwitchDisplayRequest()
            : base()
        {
            this.classID = 0x1C;
        }

        public byte Device { get; set; }

        protected override byte[] __GetBytes()
        {
            // The body is always exactly one byte, whatever Device holds.
            return new byte[] { this.Device };
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                this.Device = 0x00;
                return;
            }
            this.Device = data[0];
        }
    }
}
