/*
 * Answers a click coordinate request with a one-byte error code followed by the display id. The
 * constructor copies the display id from the request, or sets it to 0 when no request is given.
 */
using System;
using VeltaLio.Tools.Messages;
using System.Diagnostics.CodeAnalysis;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class ClickCoordinateResponse : BearerResponseMessage
	{
		private readonly INT_32 displayId;
		public ClickCoordinateResponse(ClickCoordinateRequest req)
			: base(req)
		{
			displayId = new INT_32();
			displayId.Data = req == null ? 0 : req.DisplayId;
		}

		public byte ErrorCode { get; set; }

		public static class ErrorCodes
		{
			public const byte OK = 0x0;
			/// <summary>
			/// ErrorCodes lists the two values the code defines, 0 for success and 0x80 for
			/// failure, but ErrorCode itself accepts any byte.
			/// </summary>
			public const byte Failed = 0x80;
		}

        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

		protected override byte[] GetBearerResponseMsgBytes()
		{
			byte[] arData = new byte[1+displayId.DataLength];
			arData[0] = this.ErrorCode;
			Buffer.BlockCopy(displayId.Convert(), 0, arData, 1, displayId.DataLength);
			return arData;
		}

		protected override void ParseBearerResponseMsg(byte[] data)
		{
			this.ErrorCode = data[0];
			// Check for backward compatibility
            if (data.Length >= 1 + displayId.DataLength)
            {
                // The display id starts right after the error byte and is read only when all of
                // its bytes are present.
                displayId.Parse(data, 1);
            }
		}
	}
}
