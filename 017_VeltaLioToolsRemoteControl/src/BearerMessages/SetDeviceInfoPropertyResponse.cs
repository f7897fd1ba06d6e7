using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Request reponse for SetDeviceInfoPropertyRequest.
	/// </summary>
	/// <see cref="SetDeviceInfoPropertyRequest"/>
	public class SetDeviceInfoPropertyResponse : BearerResponseMessage
	{
		/// <summary>
		/// The error message.
		/// </summary>
		private readonly STRING_UNICODE error;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SetDeviceInfoPropertyResponse(SetDeviceInfoPropertyRequest req)
			: base(req)
		{
			error = new STRING_UNICODE();
		}

		/// <summary>
		/// The error message returned by the device.
		/// </summary>
		public String Error
		{
			get => error.Data;
			set => error.Data = value;
		}
		/// <summary>
		/// Parameter to identify the error code of setting the property.
		/// </summary>
		public Byte ErrorCode { get; set; }

		// <see cref="BearerRequestMessage.GetBytes()"/>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			byte[] bytes = null;
			// Layout: one error-code byte followed by the Unicode error string.
			bytes = new Byte[error.DataLength + 1];
			bytes[0] = ErrorCode;
			Buffer.BlockCopy(error.Convert(), 0, bytes, 1, error.DataLength);

			return bytes;
		}

		// <see cref="BearerRequestMessage.Parse()"/>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			// Throws on an empty payload; the string is read from offset 1.
			ErrorCode = data[0];
			error.Parse(data, 1);
		}
	}
}
