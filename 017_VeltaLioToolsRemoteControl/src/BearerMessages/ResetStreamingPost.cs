using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the ResetStreaming message response send from the device. 
	/// </summary>
	public class ResetStreamingPost : BearerPostMessage
	{
		/// <summary>
		/// The same single response-code byte as ResetStreamingResponse, but sent as a post message
		/// under the ResetStreaming class id.
		/// </summary>
		public UINT_8 responseCode = new UINT_8();

		// <see cref="BearerPostMessage.ctor()"/>        
		public ResetStreamingPost()
		{
			classID = (byte)BearerClasses.ResetStreaming;
		}

		protected override byte[] __GetBytes()
		{
			var bytes = new byte[responseCode.DataLength];
			responseCode.Convert().CopyTo(bytes, 0);
			return bytes;
		}

		protected override void __Parse(byte[] data)
		{
			// Throws when data is null, because data.Length is read before parsing.
			responseCode.Parse(data, 0, data.Length);
		}
	}
}
