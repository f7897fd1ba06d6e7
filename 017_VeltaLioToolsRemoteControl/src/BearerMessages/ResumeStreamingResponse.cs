/*
 * Holds the device's answer to a resume-streaming request: a response code followed by the display
 * id. The constructor seeds the display id from the request, or 0 when there is no request, so a
 * reply too short to carry an id still reports the requested display.
 */
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the ResumeStreaming message response send from the device. 
	/// </summary>
	public class ResumeStreamingResponse : BearerResponseMessage
	{
		readonly INT_32 displayId;

		public ResumeStreamingResponse(ResumeStreamingRequest req)
			: base(req)
		{
			displayId = new INT_32();

			displayId.Data = req?.DisplayId ?? 0;
		}

		/// <summary>
		/// The response code.
		/// </summary>
		public ResponseCode Response { get; set; }

		/// <see cref="ResumeStreamingRequest.DisplayId"/>
		public int DisplayId
		{ 
			get { return displayId.Data; }
			set { displayId.Data = value; }
		}

		// <see cref="BearerResponseMessage.GetBearerResponseMsgBytes()"/>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			// One leading byte holds the response code, and the display id starts at offset 1.
			var returnBytes = new byte[ + 1 + displayId.DataLength];
			returnBytes[0] = (byte)Response;
			
			displayId.Convert().CopyTo(returnBytes, 1);

			return returnBytes;
		}

		// <see cref="BearerResponseMessage.ParseBearerResponseMsg(byte[])"/>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			Response = (ResponseCode)data[0];
			
			if (data.Length >= 1 + displayId.DataLength)
			{
				displayId.Parse(data, 1);
			}
		}
	}
}
