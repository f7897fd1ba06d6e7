using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents Scroll message. 
	/// </summary>
	/// <see cref="INT_32"/>
	public class ScrollRequest : BearerRequestMessage
	{
		private readonly ScrollMessage scrollMessage;
		private readonly INT_32 displayId;

		/// <summary>
		/// Constructor assigns request type to scroll and instantiates
		/// ScrollMessage.
		/// </summary>
		public ScrollRequest()
		{
			classID = (byte)BearerClasses.Scroll;
			scrollMessage = new ScrollMessage();
			displayId = new INT_32();
		}

		/// <see cref="ScrollMessage.WheelDirection"/>
		public ScrollDirection WheelDirection
		{
			get { return scrollMessage.WheelDirection; }
			set { scrollMessage.WheelDirection = value; }
		}

		/// <see cref="scrollMessage.NumberOfJumps"/>
		public UInt16 NumberOfJumps
		{
			get { return scrollMessage.NumberOfJumps; }
			set { scrollMessage.NumberOfJumps = value; }
		}

		/// <see cref="scrollMessage.PageMove"/>
		public PageJump PageMove
		{
			get { return scrollMessage.PageMove; }
			set { scrollMessage.PageMove = value; }
		}

		/// <summary>
		/// DisplayId of the display to which the message will be sent
		/// to the remote device.
		/// </summary>
		public int DisplayId
		{
			get { return displayId.Data; }
			set { displayId.Data = value; }
		}

		// <see cref="BearerRequestMessage.__GetBytes"/>
		protected override byte[] __GetBytes()
		{
			var returnData = new byte[scrollMessage.DataLength + displayId.DataLength];
			// The scroll block comes first and the display id follows at offset
			// scrollMessage.DataLength.
			Buffer.BlockCopy(scrollMessage.Convert(), 0, returnData, 0, scrollMessage.DataLength);
			Buffer.BlockCopy(displayId.Convert(), 0, returnData, scrollMessage.DataLength, displayId.DataLength);

			return returnData;
		}

		// <see cref="BearerRequestMessage.__Parse"/>
		protected override void __Parse(byte[] data)
		{
			// The scroll block is always parsed; the display id is read only when the payload is
			// long enough to hold it.
			scrollMessage.Parse(data, 0);
			if (data.Length >= scrollMessage.DataLength + displayId.DataLength)
			{
				displayId.Parse(data, scrollMessage.DataLength);
			} 
		}
	}
}
