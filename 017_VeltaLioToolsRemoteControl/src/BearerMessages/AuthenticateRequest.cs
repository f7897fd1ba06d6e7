using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	public class AuthenticateRequest : BearerRequestMessage
	{
		/// <summary>
		/// Blank constructor.
		/// </summary>
		public AuthenticateRequest()
		{
			classID = (uint) MessageClassIDs.AuthenticateRequest;
		}

		public ARRAY_BYTE aIdentity = new ARRAY_BYTE();
		public ARRAY_BYTE aChallenge = new ARRAY_BYTE();

		#region BearerRequestMessage Members

		protected override byte[] __GetBytes()
		{
			// Identity and challenge each take a fixed 20 bytes, so the payload is always 40 bytes
			// whatever the arrays hold.
			byte[] arData = new byte[20 + 20]; // Length of Identity + Length of Challenge
			aIdentity.Convert().CopyTo(arData, 0);
			aChallenge.Convert().CopyTo(arData, 20);
			return arData;
		}

		/// <summary>
		/// Needs at least 40 bytes: identity at 0..19, challenge at 20..39.
		/// </summary>
		protected override void __Parse(byte[] data)
		{
			aIdentity.Parse(data, 0, 20); // Length of Identity
			aChallenge.Parse(data, 20, 20); // Length of Challenge
		}

		#endregion
	}
}
