/*
 * Request that names one display with a width and height, sent with class ID 92. The body is three
 * 32-bit integer fields in fixed order: id, width, height. __GetBytes writes them and __Parse
 * reads them back at matching offsets.
 */
using VeltaLio.Tools.Messages;
using System;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class OptimizeStreamingRequest : BearerRequestMessage
    {
        private readonly INT_32 displayId;
        private readonly INT_32 displayWidth;
        private readonly INT_32 displayHeight;


        public OptimizeStreamingRequest() : base()
        {
            base.classID = 92;
            displayId = new INT_32();
            displayWidth = new INT_32();
            displayHeight = new INT_32();
        }

        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        public int DisplayWidth
        {
            get { return displayWidth.Data; }
            set { displayWidth.Data = value; }
        }

        public int DisplayHeight
        {
            get { return displayHeight.Data; }
            set { displayHeight.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            // The buffer is the sum of the three field lengths. Each Convert result is copied at
            // the running offset, and the last one needs no offset update.
            var rvals = new byte[displayId.DataLength + displayWidth.DataLength + displayHeight.DataLength];
            var index = 0;
            displayId.Convert().CopyTo(rvals, index);
            index += displayId.DataLength;
            displayWidth.Convert().CopyTo(rvals, index);
            index += displayWidth.DataLength;
            displayHeight.Convert().CopyTo(rvals, index);
            return rvals;
        }

        protected override void __Parse(byte[] data)
        {
            var index = 0;
            // Each field is parsed with an explicit length equal to its own DataLength, starting
            // at offset 0 of the body, so the offsets mirror those used when writing.
            displayId.Parse(data, index, displayId.DataLength);
            index += displayId.DataLength;
            displayWidth.Parse(data, index, displayWidth.DataLength);
            index += displayWidth.DataLength;
            displayHeight.Parse(data, index, displayHeight.DataLength);
        }
    }
}
