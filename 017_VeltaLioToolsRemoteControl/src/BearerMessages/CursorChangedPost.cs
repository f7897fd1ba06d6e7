/*
 * Carries a cursor shape and position as three INT_32 fields: cursor type, then X, then Y. Writing
 * uses each field's DataLength for its offset, while reading uses the fixed offsets 0, 4 and 8, so
 * the two agree only while each field is four bytes long.
 */
using System;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.RemoteControl.BearerMessages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// The message sent from the Client to the Server about the Cursor change on the Client device.
	/// </summary>
	public class CursorChangedPost : BearerPostMessage
	{
		private readonly INT_32 cursorType;
		private readonly INT_32 x;
		private readonly INT_32 y;

		public CursorChangedPost()
		{
			classID = (uint)MessageClassIDs.CursorChangedPost;
			cursorType = new INT_32();
			x = new INT_32();
			y = new INT_32();
		}

		/// <summary>
		/// The cursor enum is stored as its integer value, and reading casts it back without
		/// checking that it is defined.
		/// </summary>
		public CursorType Cursor { get { return (CursorType)cursorType.Data; } set { cursorType.Data = (int)value; } }

		public int X { get { return x.Data; } set { x.Data = value; } }

		public int Y { get { return y.Data; } set { y.Data = value; } }

		protected override byte[] __GetBytes()
		{
			byte[] arData = new byte[cursorType.DataLength + x.DataLength + y.DataLength];
			Buffer.BlockCopy(cursorType.Convert(), 0, arData, 0, cursorType.DataLength);
			Buffer.BlockCopy(x.Convert(), 0, arData, cursorType.DataLength, x.DataLength);
			Buffer.BlockCopy(y.Convert(), 0, arData, cursorType.DataLength + x.DataLength, y.DataLength);
			return arData;
		}

		protected override void __Parse(byte[] data)
		{
			cursorType.Parse(data, 0, 4);
			x.Parse(data, 4, 4);
			y.Parse(data, 8, 4);
		}
	}
}
