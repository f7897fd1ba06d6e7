/*
 * Builds and reads an authentication reply of fixed size: a 20-byte identity, a 20-byte challenge
 * and one response byte, 41 bytes in all. The reply is tied to the request it answers through the
 * base constructor.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	public class AuthenticateResponse : BearerResponseMessage
	{
		/// <summary>
		/// Blank constructor.
		/// </summary>
		public AuthenticateResponse(AuthenticateRequest req)
			: base(req)
		{
			classID = (uint) MessageClassIDs.AuthenticateRequest;
		}

		public ResponseCode Response { get; set; }
		public ARRAY_BYTE aIdentity = new ARRAY_BYTE();
		public ARRAY_BYTE aChallenge = new ARRAY_BYTE();

		#region BearerResponseMessage Members

		protected override byte[] GetBearerResponseMsgBytes()
		{
			byte[] arData = new byte[20 + 20 + 1]; // Length of Identity + Length of Challenge + Response
			aIdentity.Convert().CopyTo(arData, 0);
			aChallenge.Convert().CopyTo(arData, 20);
			arData[40] = (byte) Response;
			return arData;
		}

		protected override void ParseBearerResponseMsg(byte[] data)
		{
			aIdentity.Parse(data, 0, 20); // Length of Identity
			aChallenge.Parse(data, 20, 20); // Length of Challenge
			// The response code is the byte at index 40, so a payload shorter than 41 bytes makes
			// this indexing throw.
			Response = (ResponseCode) data[40];
		}

		#endregion
	}
}
