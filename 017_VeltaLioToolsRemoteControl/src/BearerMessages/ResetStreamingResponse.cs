/*
 * Carries the device's reply to a reset-streaming request as a single response-code field. The
 * serialized body is exactly that field's bytes, and parsing reads it from the start of the body.
 */
using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the ResetStreaming message response send from the device. 
	/// </summary>
	public class ResetStreamingResponse : BearerResponseMessage
	{
		public UINT_8 responseCode = new UINT_8();

		public ResetStreamingResponse(ResetStreamingRequest request)
			: base(request)
		{
		}

		// <see cref="BearerResponseMessage.GetBearerResponseMsgBytes()"/>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			var bytes = new byte[responseCode.DataLength];
			responseCode.Convert().CopyTo(bytes, 0);
			return bytes;
		}

		// <see cref="BearerResponseMessage.ParseBearerResponseMsg(byte[])"/>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			// The whole body length is handed to the field parser.
			responseCode.Parse(data, 0, data.Length);
		}
	}
}
