using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the ScreenPreviewControlResponse message response send from the device. 
	/// </summary>
	public class ScreenPreviewControlResponse : BearerResponseMessage
	{
		public ScreenPreviewControlResponse(ScreenPreviewControlRequest req) : base(req) { }

		/// <summary>
		/// Gets or sets the response for ScreenPreviewControlRequest message.
		/// </summary>
		public ResponseCode Status { get; set; }

		/// <summary>
		/// Gets the specific response data as an array of bytes.
		/// </summary>
		/// <return>Returns the specific response data as an array of bytes.</return>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			// The payload is one byte holding the status code.
			return new[] { (byte)Status };
		}

		/// <summary>
		/// Parse the input byte array and extract the ScreenPreviewControlResponse message.
		/// </summary>
		/// <param name="data">The byte array that contains the ScreenPreviewControlResponse message.</param>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			// Throws on an empty payload, since byte 0 is read unconditionally.
			Status = (ResponseCode)data[0];
		}
	}
}
