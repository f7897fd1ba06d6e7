/*
 * Request form of a click position: an embedded coordinate struct followed by a signed display id,
 * with X, Y and DisplayId exposed as plain properties. Its layout matches the click coordinate
 * post, and ClickCoordinateResponse copies DisplayId from the request it is built from.
 */
using System;
using VeltaLio.Tools.Messages;
using System.Diagnostics.CodeAnalysis;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class ClickCoordinateRequest : BearerRequestMessage
    {
        private readonly ClickCoordinateMessage coordinate;
        private readonly INT_32 displayId;

        public ClickCoordinateRequest()
        {
            classID = (uint)MessageClassIDs.ClickCoordinatePost;
            coordinate = new ClickCoordinateMessage();
            displayId = new INT_32();
        }

        public ushort X
        {
            get { return coordinate.X; }
            set { coordinate.X = value; }
        }

        public ushort Y
        {
            get { return coordinate.Y; }
            set { coordinate.Y = value; }
        }

        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            // The buffer size is the coordinate length plus the id length, and the id is placed
            // immediately after the coordinate.
            byte[] arData = new byte[coordinate.DataLength + displayId.DataLength];
            Buffer.BlockCopy(coordinate.Convert(), 0, arData, 0, coordinate.DataLength);
            Buffer.BlockCopy(displayId.Convert(), 0, arData, coordinate.DataLength, displayId.DataLength);
            return arData;
        }

        protected override void __Parse(byte[] data)
        {
            // A payload that ends after the coordinate still parses, and the display id then keeps
            // its existing value.
            coordinate.Parse(data);
            // Check for backward compatibility.
            if (data.Length >= coordinate.DataLength + displayId.DataLength)
            {
                displayId.Parse(data, coordinate.DataLength);
            }
        }
    }
}
