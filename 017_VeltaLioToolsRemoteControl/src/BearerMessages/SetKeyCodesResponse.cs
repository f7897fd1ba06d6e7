using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Class to Create Set Key Codes Response Messages.
	/// </summary>
	public class SetKeyCodesResponse : BearerResponseMessage
	{
		/// <summary>
		/// Enum to specify the Key setup status.
		/// </summary>
		public enum SetKeyStatus : byte
		{
			/// <summary>
			/// Representing Key Setup Failure.
			/// </summary>
			Failure = 0x00,

			/// <summary>
			/// Representing Key Setup Success.
			/// </summary>
			Success = 0x01,
		}

		/// <summary>
		/// Holds the response status
		/// </summary>
		private byte status = 0x00;


		/// <summary>
		/// Initializes the SetChromeKeyCodeResponse instance 
		/// </summary>
		/// <param name="req">The instance of SetChromeKeyCodeRequest</param>
		public SetKeyCodesResponse(SetKeyCodesRequest req)
			: base(req)
		{

		}

		/// <summary>
		/// Gets or Sets the Response status
		/// </summary>
		public SetKeyStatus Status
		{
			get { return (SetKeyStatus)status; }
			set { status = (byte)value; }
		}

		/// <summary>
		/// Gets the SetChromeKeyCodeResponse message
		/// </summary>
		/// <returns>an array of byte containing the message</returns>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			// The payload is the single status byte; it defaults to Failure (0) until set.
			var bytes = new byte[] { status };

			return bytes;
		}

		/// <summary>
		/// Parses the SetChromeKeyCode message from a byte array
		/// </summary>
		/// <param name="data">The byte array holding the message</param>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			// Null is rejected explicitly, but an empty array throws on the index instead.
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			status = data[0];
		}
	}
}
