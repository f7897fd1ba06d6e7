/*
 * Posts a click that also names the mouse button, laid out as one button byte, then X, then Y,
 * then a signed display id. GetDataLength gives the full size of that layout. It is used both to
 * size the output buffer and as the threshold that decides whether an incoming payload includes
 * the display id.
 */
using System;
using VeltaLio.Tools.Messages;
using System.Diagnostics.CodeAnalysis;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class ClickCoordinatePostEx : BearerPostMessage
	{
		private readonly UINT_16 x;
		private readonly UINT_16 y;
        private readonly INT_32 displayId;

		public ClickCoordinatePostEx()
		{
			classID = (uint)MessageClassIDs.ClickCoordinatePostEx;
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

		public MouseButton MouseButton { get; set; }

        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        public int GetDataLength()
        {
            return 1 + // MouseButton length
                x.DataLength +
                y.DataLength +
                displayId.DataLength;                
        }

		protected override byte[] __GetBytes()
		{
            int iOffset = 0;
			byte[] arData = new byte[GetDataLength()];
			// The button enum is narrowed to a single byte at offset 0, and iOffset is
			// post-incremented so X starts at offset 1.
			arData[iOffset++] = (byte) MouseButton;
			Buffer.BlockCopy(x.Convert(), 0, arData, iOffset, x.DataLength);
			iOffset += x.DataLength;
			Buffer.BlockCopy(y.Convert(), 0, arData, iOffset, y.DataLength);
			iOffset += y.DataLength;
            Buffer.BlockCopy(displayId.Convert(), 0, arData, iOffset, displayId.DataLength);
            return arData;
		}

		protected override void __Parse(byte[] data)
		{
            int iOffset = 0;
			// Any byte value is cast to MouseButton without checking that it names a defined
			// member.
			MouseButton = (MouseButton) data[iOffset++];
			x.Parse(data, iOffset, 2);
			iOffset += x.DataLength;
			y.Parse(data, iOffset, 2);
			iOffset += y.DataLength;
            // Check for backward compatibility.
            if (data.Length >= GetDataLength())
            {
                // Payloads that end after Y fall below GetDataLength, so this read is skipped and
                // the display id keeps its previous value.
                displayId.Parse(data, iOffset);
            }
		}
	}
}
