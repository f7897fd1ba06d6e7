/*
 * Builds and reads the payload of a request that restarts streaming for one display with new
 * quality, stretch and size settings. __GetBytes joins the five fields in a fixed order, and
 * __Parse reads them back at the same running offsets. Both methods must change together when a
 * field is added or reordered.
 */
using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the Reset Streaming Request message, which is send from helper
	/// to the device. 
	/// </summary>
	/// <see cref="INT_32"/>
	public class ResetStreamingRequest : BearerRequestMessage
	{
		public INT_32 displayId = new INT_32();
		public UINT_8 level = new UINT_8();
		public UINT_8 stretchLevel = new UINT_8();
		public UINT_16 width = new UINT_16();
		public UINT_16 height = new UINT_16();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ResetStreamingRequest()
		{
			classID = (byte)(BearerClasses.ResetStreaming);
			displayId = new INT_32();
			level = new UINT_8();
			stretchLevel = new UINT_8();
			width = new UINT_16();
			height = new UINT_16();
		}

		// <see cref="BearerRequestMessage.__GetBytes()"/>
		protected override byte[] __GetBytes()
		{
			int index = 0;
			// The buffer is the sum of the five field lengths, so no padding or separator sits
			// between the fields.
			var payloadBytes = new byte[displayId.DataLength + level.DataLength + stretchLevel.DataLength + width.DataLength + height.DataLength];
			Buffer.BlockCopy(displayId.Convert(), 0, payloadBytes, index, displayId.DataLength);
			index = index + displayId.DataLength;
			Buffer.BlockCopy(level.Convert(), 0, payloadBytes, index, level.DataLength);
			index = index + level.DataLength;
			Buffer.BlockCopy(stretchLevel.Convert(), 0, payloadBytes, index, stretchLevel.DataLength);
			index = index + stretchLevel.DataLength;
			Buffer.BlockCopy(width.Convert(), 0, payloadBytes, index, width.DataLength);
			index = index + width.DataLength;
			Buffer.BlockCopy(height.Convert(), 0, payloadBytes, index, height.DataLength);

			return payloadBytes;
		}

		// <see cref="BearerRequestMessage.__Parse"/>
		protected override void __Parse(byte[] data)
		{
			// A null payload is rejected up front instead of being passed to the field parsers.
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			// Each field's offset is the sum of the lengths of the fields before it, which matches
			// the order written by __GetBytes.
			int index = 0;
			displayId.Parse(data, index);
			index = index + displayId.DataLength;
			level.Parse(data, index);
			index = index + level.DataLength;
			stretchLevel.Parse(data, index);
			index = index + stretchLevel.DataLength;
			width.Parse(data, index);
			index = index + width.DataLength;
			height.Parse(data, index);
		}
	}
}
