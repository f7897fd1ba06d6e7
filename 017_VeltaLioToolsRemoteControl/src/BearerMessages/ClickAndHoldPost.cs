/*
 * Encodes a click-and-hold position as X and Y followed by a display id, in that order. Parsing
 * accepts shorter payloads that end after the coordinates and leaves the display id untouched in
 * that case.
 */
using System;
using VeltaLio.Tools.Messages;
using System.Diagnostics.CodeAnalysis;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class ClickAndHoldPost : BearerPostMessage
    {
        private readonly UINT_16 x;
        private readonly UINT_16 y;
        private readonly INT_32 displayId;

        public ClickAndHoldPost()
        {
            classID = (uint)MessageClassIDs.ClickAndHoldPost;
            x = new UINT_16();
            y = new UINT_16();
            displayId = new INT_32();
        }

        public ushort X
        {
            get { return x.Data; }
            set { x.Data = value; }
        }

        public ushort Y
        {
            get { return y.Data; }
            set { y.Data = value; }
        }

        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            byte[] arData = new byte[x.DataLength + y.DataLength+displayId.DataLength];

            // The buffer holds x, then y at x.DataLength, then the display id after both, so its
            // size is the sum of the three field lengths.
            Buffer.BlockCopy(x.Convert(), 0, arData, 0, x.DataLength);
            Buffer.BlockCopy(y.Convert(), 0, arData, x.DataLength, y.DataLength);
            Buffer.BlockCopy(displayId.Convert(), 0, arData, x.DataLength+y.DataLength, displayId.DataLength);
            return arData;
        }

        protected override void __Parse(byte[] data)
        {   
            x.Parse(data, 0, 0);
            // Y is read from the fixed offset 2, which lines up with the serialized layout only
            // while X occupies two bytes.
            y.Parse(data, 2, 2);
            // Check for backward compatibility.
            if (data.Length >= x.DataLength + y.DataLength + displayId.DataLength)
            {
                // When the payload stops after Y, this read is skipped and DisplayId keeps
                // whatever value it already had.
                displayId.Parse(data, x.DataLength + y.DataLength);
            }
        }
    }
}
