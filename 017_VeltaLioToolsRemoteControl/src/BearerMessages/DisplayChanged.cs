/*
 * Post message class 75 reporting a display change. The layout is one reason byte followed by a
 * serialized DisplayDevice. Device is created once in the constructor and has only a getter, so
 * parsing fills that same instance in place.
 */
using System;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DisplayChanged : Messages.BearerPostMessage
    {
        public DisplayChanged()
        {
            classID = 75;
            Device = new DisplayDevice();
        }

        public DisplayChangedReason Reason { get; set; }
        public DisplayDevice Device { get; }

        #region implementation

        protected override byte[] __GetBytes()
        {
            // The one extra byte at index 0 holds Reason, and Device starts at offset 1.
            var ret = new byte[1 + Device.DataLength];
            // Reason is cast to byte, so enum values above 255 would be truncated.
            ret[0] = (byte) Reason;
            Buffer.BlockCopy(Device.Convert(), 0, ret, 1, Device.DataLength);
            return ret;
        }

        protected override void __Parse(byte[] data)
        {
            // Reading data[0] assumes at least one byte. An empty or null payload throws before
            // Device is parsed.
            Reason = (DisplayChangedReason) data[0];
            Device.Parse(data, 1);
        }

        #endregion
    }
}
