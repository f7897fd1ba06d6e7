using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Response message for ScrollRequest.
	/// </summary>
	public class ScrollResponse : BearerResponseMessage
	{
		/// <summary>
		/// ScrollResponse-level error constants.
		/// </summary>
		public static class ErrorCodes
		{
			/// <summary>
			/// Nothing went wrong.
			/// </summary>
			public const byte OK = 0x00;

			/// <summary>
			/// General failure code.
			/// </summary>
			public const byte Failed = 0x80;
		}

		private readonly INT_32 displayId;

		/// <summary>
		/// Initializes Scroll failure reason by Response class
		/// </summary>
		/// <param name="req"></param>
		public ScrollResponse(ScrollRequest req)
			: base(req)
		{
			displayId = new INT_32();
			// Echoes the request's display id, or 0 when no request is given.
			displayId.Data = req?.DisplayId ?? 0;
		}

		/// <summary>
		/// Error code to identify scroll failure across Response messages.
		/// </summary>
		public byte ErrorCode { get; set; }

		// <see cref="BearerResponseMessage.GetBearerResponseMsgBytes()"/>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			// Layout: one error-code byte followed by the display id.
			var errorCodeArray = new byte[1 + displayId.DataLength];
			errorCodeArray[0] = ErrorCode;
			Buffer.BlockCopy(displayId.Convert(), 0, errorCodeArray, 1, displayId.DataLength);
			return errorCodeArray;
		}

		// <see cref="BearerResponseMessage.ParseBearerResponseMsg"/>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			// Throws on an empty payload; the display id is optional.
			ErrorCode = data[0];
			if (data.Length >= 1 + displayId.DataLength)
			{
				displayId.Parse(data, 1);
			}
		}
	}
}
