using System;
using System.Collections.Generic;
using System.Linq;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// The SecurityPolicyResponse class defines the message to response an XML
	/// file from a helper to a client.
	/// </summary>
	/// <see cref="UINT_8" />
	/// <seealso cref="VeltaLio.Tools.Messages.BearerResponseMessage" />
	public class SecurityPolicyResponse : BearerResponseMessage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityPolicyResponse"/>.
		/// </summary>
		/// <param name="req">The request.</param>
		public SecurityPolicyResponse(SecurityPolicyRequest req)
			: base(req)
		{
			// ResponseCode is given an instance here so that serialization does not dereference
			// null.
			ResponseCode = new UINT_8();
		}

		/// <summary>
		/// Gets the response code.
		/// </summary>
		public UINT_8 ResponseCode { get; set; }

		/// <see cref="BearerResponseMessage.GetBearerResponseMsgBytes"/>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			// The payload is only the response-code byte.
			var bytes = new Byte[ResponseCode.DataLength];
			ResponseCode.Convert().CopyTo(bytes, 0);
			return bytes;
		}

		/// <see cref="BearerResponseMessage.ParseBearerResponseMsg"/>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			// A length of 0 is passed, as in the request's field parsing.
			ResponseCode.Parse(data, 0, 0);
		}
	}
}
