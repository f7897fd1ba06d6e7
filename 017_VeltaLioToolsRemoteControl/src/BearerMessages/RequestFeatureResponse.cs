using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the RequestFeature message response send from the device. 
	/// </summary>
	public class RequestFeatureResponse : BearerResponseMessage
	{
		public RequestFeatureResponse(RequestFeatureRequest req)
			: base(req)
		{
		}

		/// <summary>
		/// The response from the device.
		/// </summary>
		public ResponseCode Status { get; set; }

		// <see cref="BearerResponseMessage.GetBearerResponseMsgBytes()"/>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			// The payload is one byte holding the status code.
			return new[] { (byte)Status };
		}

		// <see cref="BearerResponseMessage.ParseBearerResponseMsg(byte[])"/>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			// Throws on an empty payload, since the status byte is read unconditionally.
			Status = (ResponseCode)data[0];
		}
	}
}
