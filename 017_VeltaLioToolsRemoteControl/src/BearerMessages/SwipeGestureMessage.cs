/*
 * Serializes a swipe as five unsigned 16-bit values laid out back to back: start point (X1, Y1),
 * end point (X2, Y2), then an acceleration ratio. It is an ApData component that the swipe post
 * and request messages embed. Those messages place a display id right after it, using this
 * DataLength as the offset.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Collections.Generic;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    class SwipeGestureMessage : ApData
    {
        public UINT_16 accelerationRatio;
        private readonly UINT_16 x1;
        private readonly UINT_16 y1;
        private readonly UINT_16 x2;
        private readonly UINT_16 y2;
        public SwipeGestureMessage()
        {
            this.x1 = new UINT_16();
            this.y1 = new UINT_16();
            this.x2 = new UINT_16();
            this.y2 = new UINT_16();
            this.accelerationRatio = new UINT_16();
        }

        public UInt16 X1 { get => this.x1.Data; set => this.x1.Data = value; }
        public UInt16 Y1 { get => this.y1.Data; set => this.y1.Data = value; }
        public UInt16 X2 { get => this.x2.Data; set => this.x2.Data = value; }
        public UInt16 Y2 { get => this.y2.Data; set => this.y2.Data = value; }
        public UInt16 AccelerationRatio { get => this.accelerationRatio.Data; set => this.accelerationRatio.Data = value; }
        /// <summary>
        /// Reports the composite to the ApData base as raw bytes.
        /// </summary>
        public override ApDataType Type
        {
            get
            {
                return ApDataType.Bytes;
            }
        }

        /// <summary>
        /// The total is the sum of the five field lengths. It sizes Convert's buffer and tells
        /// embedding messages where their next field starts.
        /// </summary>
        public override int DataLength
        {
            get
            {
                return this.x1.DataLength + 
                       this.y1.DataLength +
                       this.x2.DataLength + 
                       this.y2.DataLength +
                       this.accelerationRatio.DataLength;
            }
        }

        public override byte[] Convert()
        {
            byte[] data = new byte[this.DataLength];

            // The offsets are fixed in 2-byte steps (0, 2, 4, 6, 8), which matches DataLength only
            // while each UINT_16 converts to 2 bytes. A change to a field type must update these
            // offsets and those in __Parse together.
            this.x1.Convert().CopyTo(data, 0);
            this.y1.Convert().CopyTo(data, 2);
            this.x2.Convert().CopyTo(data, 4);
            this.y2.Convert().CopyTo(data, 6);
            this.accelerationRatio.Convert().CopyTo(data, 8);

            return data;
        }

        /// <summary>
        /// The length argument is not used. Every field is read at a fixed offset from startIndex,
        /// so data must extend past startIndex + 8 by the last field's size.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            this.x1.Parse(data, startIndex);
            this.y1.Parse(data, startIndex + 2);
            this.x2.Parse(data, startIndex + 4);
            this.y2.Parse(data, startIndex + 6);
            this.accelerationRatio.Parse(data, startIndex + 8);
        }
    }
}
