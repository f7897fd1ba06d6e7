using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Class to Create Set Key Codes Request Messages.
	/// </summary>
	public class SetKeyCodesRequest : BearerRequestMessage
	{
		/// <summary>
		/// Enum to specify the Key encoding format(JSON, XML or NONE).
		/// </summary>
		public enum KeyEncodingFormat : byte
		{
			/// <summary>
			/// Representing Key as NONE.
			/// </summary>
			None,

			/// <summary>
			/// Representing Key as Json.
			/// </summary>
			Json,

			/// <summary>
			/// Representing Key as Xml.
			/// </summary>
			Xml
		};

		/// <summary>
		/// The encoding format of the key maps and the key maps themselves.
		/// </summary>
		private UINT_8 encoding = new UINT_8();
		/// <summary>
		/// The key-map text follows the encoding byte on the wire.
		/// </summary>
		private STRING_UNICODE keyMaps = new STRING_UNICODE();

		/// <summary>
		/// Initializes the request class type to SetChromeKeyCodes
		/// </summary>
		public SetKeyCodesRequest()
		{
			classID = (byte)(BearerClasses.SetChromeKeyCodesRequest);
		}

		/// <summary>
		/// Gets or sets Key Maps.
		/// </summary>
		public String KeyMaps
		{
			get { return keyMaps.Data; }
			set
			{
				keyMaps.Data = value;
			}
		}
		/// <summary>
		/// Gets or sets the Key Encoding format.
		/// </summary>
		public KeyEncodingFormat Encoding
		{
			get { return (KeyEncodingFormat)encoding.Data; }
			set
			{
				encoding.Data = (byte)value;
			}
		}
		/// <summary>
		/// Gets the SetChromeKeyCodeRequest message as an array of bytes
		/// </summary>
		/// <returns>the SetChromeKeyCodeRequest message as an array of bytes</returns>
		protected override byte[] __GetBytes()
		{
			// The buffer holds the encoding byte plus the serialized key maps.
			var bytes = new byte[encoding.DataLength + keyMaps.DataLength];
			int counter = 0;
			encoding.Convert().CopyTo(bytes, counter);
			counter += encoding.DataLength;
			keyMaps.Convert().CopyTo(bytes, counter);
			return bytes;
		}

		/// <summary>
		/// Parses the SetChromeKeyCodeRequest message from an array of bytes
		/// </summary>
		/// <param name="data">The byte array</param>
		protected override void __Parse(byte[] data)
		{
			int counter = 0;
			// Parsing is in write order; the key-map length passed is that of the current value,
			// not one read from data.
			encoding.Parse(data, counter, encoding.DataLength);
			counter += encoding.DataLength;
			keyMaps.Parse(data, counter, keyMaps.DataLength);
		}
	}
}
