using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{

	/// <summary>
	/// Represents the ResumeStreaming message, which is send from helper to
	/// the device. 
	/// </summary>
	public class ResumeStreamingRequest : BearerRequestMessage
	{
		readonly INT_32 displayId;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ResumeStreamingRequest()
		{
			classID = (byte)BearerClasses.Resume;
			displayId = new INT_32();
		}

		/// <summary>
		/// The id of the display whose streaming is resumed.
		/// </summary>
		public int DisplayId
		{
			get { return displayId.Data; }
			set { displayId.Data = value; }
		}


		// <see cref="BearerRequestMessage.__GetBytes()"/>
		protected override byte[] __GetBytes()
		{
			// The payload is only the encoded display id.
			return ((ApData)displayId).Convert();
		}

		// <see cref="BearerRequestMessage.__Parse"/>
		protected override void __Parse(byte[] data)
		{
			// A null or too-short payload is ignored, so DisplayId keeps its current value.
			if (data?.Length >= displayId.DataLength)
			{ 
				displayId.Parse(data);
			}
		}
	}
}
