/*
 * Packs an X and Y pair of unsigned 16-bit values into a struct-typed data item that other
 * messages embed. Its length is the sum of the two fields, and it writes and reads Y two bytes
 * after X.
 */
using System;
using System.Collections.Generic;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	internal class ClickCoordinateMessage : ApData
	{
		private readonly UINT_16 x;
		private readonly UINT_16 y;

		public ClickCoordinateMessage()
		{
			x = new UINT_16();
			y = new UINT_16();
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

		public override ApDataType Type
		{
			get
			{
				return ApDataType.Struct;
			}
		}

		public override int DataLength
		{
			get
			{
				return x.DataLength + y.DataLength;
			}
		}

		public override byte[] Convert()
		{
			byte[] data = new byte[DataLength];
			x.Convert().CopyTo(data, 0);
			y.Convert().CopyTo(data, 2);
			return data;
		}

		protected override void __Parse(byte[] data, int startIndex, int length)
		{
			// The length argument is not used; both values are read from startIndex onward.
			x.Parse(data, startIndex);
			y.Parse(data, startIndex + 2);
		}
	}
}
