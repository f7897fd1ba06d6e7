/*
 * Answers a curtain mode request, linked to it through the base constructor, with a single
 * response code stored as one byte at offset 0 on both write and read.
 */
using System;
using System.Collections.Generic;

using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	public class CurtainModeResponse : BearerResponseMessage
	{
		private readonly UINT_8 response;

		public CurtainModeResponse(CurtainModeRequest req)
			: base(req)
		{
			response = new UINT_8();
		}

		public ResponseCode Response
		{
			get { return (ResponseCode)response.Data; }
			// The enum is narrowed to a byte, so only its low byte survives serialization.
			set { response.Data = (byte)value; }
		}

		protected override byte[] GetBearerResponseMsgBytes()
		{
			byte[] data = new byte[response.DataLength];
			int position = 0;
			response.Convert().CopyTo(data, position);
			return data;
		}

		protected override void ParseBearerResponseMsg(byte[] data)
		{
			int position = 0;
			response.Parse(data, position, response.DataLength);             
		}
	}
}
