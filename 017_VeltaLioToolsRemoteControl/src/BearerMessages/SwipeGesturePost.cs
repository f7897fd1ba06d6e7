/*
 * Sends a swipe gesture as a post: the five-value gesture block followed by a 32-bit display id.
 * The coordinate and acceleration properties forward to the embedded SwipeGestureMessage. The
 * gesture's DataLength sets the display id's offset for both writing and reading.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class SwipeGesturePost : BearerPostMessage
    {
        private readonly SwipeGestureMessage gesture;
        private readonly INT_32 displayId;
        public SwipeGesturePost()
        {
            // Uses the same class id, 0x1A, and the same body layout as SwipeGestureRequest.
            this.classID = 0x1A;
            this.gesture = new SwipeGestureMessage();
            this.displayId = new INT_32();
        }
        public UInt16 X1 { get => this.gesture.X1; set => this.gesture.X1 = value; }

        public UInt16 Y1 { get => this.gesture.Y1; set => this.gesture.Y1 = value; }

        public UInt16 X2 { get => this.gesture.X2; set => this.gesture.X2 = value; }

        public UInt16 Y2 { get => this.gesture.Y2; set => this.gesture.Y2 = value; }

        public UInt16 AccelerationRatio { get => this.gesture.AccelerationRatio; set => this.gesture.AccelerationRatio = value; }

        public int DisplayId { get => this.displayId.Data; set => this.displayId.Data = value; }

        protected override byte[] __GetBytes()
        {
            // Example: if the gesture block is 10 bytes and the id 4, the body is 14 bytes, with
            // the id starting at offset 10.
            byte[] result = new byte[this.gesture.DataLength + this.displayId.DataLength];

            Buffer.BlockCopy(this.gesture.Convert(), 0, result, 0, this.gesture.DataLength);
            Buffer.BlockCopy(this.displayId.Convert(), 0, result, this.gesture.DataLength, this.displayId.DataLength);
            return result;
        }

        protected override void __Parse(byte[] data)
        {
            // The gesture is always parsed from offset 0. The display id is read only when the
            // body also covers it, so a gesture-only body leaves DisplayId unchanged.
            this.gesture.Parse(data, 0);
            if (data.Length >= this.gesture.DataLength + this.displayId.DataLength)
            {
                this.displayId.Parse(data, this.gesture.DataLength);
            }
        }
    }
}
