using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the ScreenPreviewControlRequest message, which is send from helper (admin)
	/// to the device. 
	/// </summary>
	/// <see cref="UINT_8"/>
	/// <see cref="UINT_32"/>
	/// <see cref="DOUBLE"/>
	public class ScreenPreviewControlRequest : BearerRequestMessage
	{
		readonly UINT_8 enableScreenPreview;
		readonly UINT_32 thumbnailWidth;
		readonly DOUBLE fps;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ScreenPreviewControlRequest()
		{
			classID = (byte)(BearerClasses.ScreenPreviewControl);
			enableScreenPreview = new UINT_8();
			thumbnailWidth = new UINT_32();
			fps = new DOUBLE();
		}

		/// <summary>
		/// The request from the admin, should screen preview be generated or not.
		/// </summary>
		public bool EnableScreenPreview
		{
			// Any nonzero byte reads as true; setting writes 1 or 0.
			get { return Convert.ToBoolean(enableScreenPreview.Data); }
			set { enableScreenPreview.Data = Convert.ToByte(value); }
		}

		/// <summary>
		/// The requested width of the thumbnail image.
		/// </summary>
		public UInt32 ThumbnailWidth
		{
			get { return thumbnailWidth.Data; }
			set { thumbnailWidth.Data = value; }
		}

		/// <summary>
		/// The rate at which the screen capture frequency.
		/// </summary>
		public Double Fps
		{
			get { return fps.Data; }
			set { fps.Data = value; }
		}

		/// <summary>
		/// Gets the specific request data as an array of bytes.
		/// </summary>
		/// <return>Returns the specific request data as an array of bytes.</return>
		protected override byte[] __GetBytes()
		{
			int currentLocation = 0;
			// Layout: enable flag, thumbnail width, fps, packed in this order; the buffer size is
			// the sum of the three lengths.
			var bytes = new byte[enableScreenPreview.DataLength + thumbnailWidth.DataLength + fps.DataLength];
			Buffer.BlockCopy(enableScreenPreview.Convert(), 0, bytes, currentLocation, enableScreenPreview.DataLength);
			currentLocation += enableScreenPreview.DataLength;
			Buffer.BlockCopy(thumbnailWidth.Convert(), 0, bytes, currentLocation, thumbnailWidth.DataLength);
			currentLocation += thumbnailWidth.DataLength;
			Buffer.BlockCopy(fps.Convert(), 0, bytes, currentLocation, fps.DataLength);

			return bytes;
		}

		/// <summary>
		/// Parse the input byte array and extract the ScreenPreviewControlRequest message.
		/// </summary>
		/// <param name="data">The byte array that contains the ScreenPreviewControlRequest message.</param>
		protected override void __Parse(byte[] data)
		{
			// Reads the fields in the same order they are written; there is no null or length
			// check here.
			int currentLocation = 0;
			enableScreenPreview.Parse(data, currentLocation);
			currentLocation += enableScreenPreview.DataLength;
			thumbnailWidth.Parse(data, currentLocation);
			currentLocation += thumbnailWidth.DataLength;
			fps.Parse(data, currentLocation);
		}
	}
}
