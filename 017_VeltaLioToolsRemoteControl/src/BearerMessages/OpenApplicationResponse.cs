/*
 * Reply to an open-application request. Its body is one error-code byte followed by an error
 * string.
 */
using VeltaLio.Tools.Messages;
using System;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class OpenApplicationResponse : BearerResponseMessage
    {
	    private readonly STRING_UNICODE error;

        public OpenApplicationResponse(OpenApplicationRequest req) : base(req)
        {
	        error = new STRING_UNICODE();
	    }

	    public string Error
	    {
            get { return error.Data; }
            set { error.Data = value; }
	    }

        public byte ErrorCode { get; set; }

        /// <summary>
        /// Values for ErrorCode. Failed and Partial have the high bit set, and OK is zero.
        /// </summary>
        public static class ErrorCodes
        {
            public const byte OK = 0x00;
            public const byte Failed = 0x80;
            public const byte Partial = 0x81;
        }

	    protected override byte[] GetBearerResponseMsgBytes()
	    {
            byte[] rvals;

		    // One extra leading byte holds ErrorCode, so a string of N bytes gives a body of N + 1
		    // bytes, and parsing reads the string from offset 1.
		    rvals = new byte[error.DataLength + 1];

		    rvals[0] = ErrorCode;

		    Buffer.BlockCopy(error.Convert(), 0, rvals, 1 ,error.DataLength);

		    return rvals;
	    }

	    protected override void ParseBearerResponseMsg(byte[] data)
	    {
		    ErrorCode = data[0];
		    error.Parse(data, 1);
	    }
    }
}
