using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// A mouse event on a streamed display, in stream coordinates. Body: display ID, event type,
    /// X, Y and event data as four-byte signed values, then a four-byte unsigned time offset;
    /// 24 bytes in all.
    /// </summary>
    public class MouseEventPost : BearerPostMessage
    {
        private readonly INT_32 displayId = new INT_32();
        private readonly INT_32 mouseEvent = new INT_32();
        private readonly INT_32 x = new INT_32();
        private readonly INT_32 y = new INT_32();
        private readonly INT_32 data = new INT_32();
        private readonly UINT_32 timeOffset = new UINT_32();

        public MouseEventPost()
        {
            classID = (byte)RemoteControlClassID.MOUSE;
            simpleParameters.Add(displayId);
            simpleParameters.Add(mouseEvent);
            simpleParameters.Add(x);
            simpleParameters.Add(y);
            simpleParameters.Add(data);
            simpleParameters.Add(timeOffset);
        }

        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        public MouseEventType Event
        {
            get { return (MouseEventType)mouseEvent.Data; }
            set { mouseEvent.Data = (int)value; }
        }

        public int X
        {
            get { return x.Data; }
            set { x.Data = value; }
        }

        public int Y
        {
            get { return y.Data; }
            set { y.Data = value; }
        }

        /// <summary>
        /// Wheel delta for wheel events.
        /// </summary>
        public int Data
        {
            get { return data.Data; }
            set { data.Data = value; }
        }

        public uint TimeOffset
        {
            get { return timeOffset.Data; }
            set { timeOffset.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            return __SerializeSimpleParameterList();
        }

        protected override void __Parse(byte[] data)
        {
            __ParseIntoSimpleParameterList(data, 0);
        }
    }
}
