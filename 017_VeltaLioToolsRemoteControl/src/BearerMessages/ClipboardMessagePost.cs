/*
 * Carries clipboard content as a fixed sequence of seven fields: a format byte, plain and HTML
 * text as Unicode strings, a compression algorithm byte, an encoding byte, and plain and HTML
 * binary arrays. The three enum properties convert between their enum types and single stored
 * bytes, and the binary arrays are reached through get and set methods. __GetBytes and __Parse
 * walk the same order with a running position, so both must change together whenever the layout
 * does.
 */
using System;
using System.Collections.Generic;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using VeltaLio.Tools.Messages;
using System.Diagnostics.CodeAnalysis;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class ClipboardMessagePost : BearerPostMessage
	{
		private readonly UINT_8 dataformat;
		private readonly STRING_UNICODE plainText;
		private readonly STRING_UNICODE htmlText;
		private readonly UINT_8 compressionAlgorithm;
		private readonly UINT_8 encoding;
		private readonly ARRAY_RAWBYTE plainTextBinary;
		private readonly ARRAY_RAWBYTE htmlTextBinary;

		public ClipboardMessagePost()
		{
			classID = (uint)MessageClassIDs.ClipboardMessagePost;
			dataformat = new UINT_8();
			plainText = new STRING_UNICODE();
			htmlText = new STRING_UNICODE();
			compressionAlgorithm = new UINT_8();
			encoding = new UINT_8();
			plainTextBinary = new ARRAY_RAWBYTE();
			htmlTextBinary = new ARRAY_RAWBYTE();
		}

		public ClipboardFormat DataFormat
		{
			// Enum.ToObject returns a value even for a byte that matches no defined member, so
			// callers may see undefined format values.
			get { return (ClipboardFormat)Enum.ToObject(typeof(ClipboardFormat), dataformat.Data); }
			set { dataformat.Data = (byte)value; }
		}

		public string PlainText
		{
			get { return plainText.Data; }
			set { plainText.Data = value; }
		}

		public string HtmlText
		{
			get { return htmlText.Data; }
			set { htmlText.Data = value; }
		}

		public CompressionAlgorithm CompressionAlgorithm
		{
			get { return (CompressionAlgorithm)Enum.ToObject(typeof(CompressionAlgorithm), compressionAlgorithm.Data); }
			set { compressionAlgorithm.Data = (byte)value; }
		}
		public DataEncoding Encoding
		{
			get { return (DataEncoding)Enum.ToObject(typeof(DataEncoding), encoding.Data); }
			set { encoding.Data = (byte)value; }
		}

		/// <summary>
		/// Both binary accessors pass straight through to the field's Data property.
		/// </summary>
		public byte[] GetPlainTextBinary()
		{
			return plainTextBinary.Data; 
		}

		public void SetPlainTextBinary(byte[] value)
		{
			plainTextBinary.Data = value;
		}

		public byte[] GetHtmlTextBinary()
		{
			return htmlTextBinary.Data;
		}

		public void SetHtmlTextBinary(byte[] value)
		{
			htmlTextBinary.Data = value;
		}

		protected override byte[] __GetBytes()
		{
			// The buffer size is the sum of all seven current field lengths. Each field is copied
			// at the running position made up of the lengths of the fields before it.
			byte[] arData = new byte[
				dataformat.DataLength +
				plainText.DataLength +
				htmlText.DataLength +
				compressionAlgorithm.DataLength +
				encoding.DataLength +
				plainTextBinary.DataLength +
				htmlTextBinary.DataLength
				];
			int position = 0;
			dataformat.Convert().CopyTo(arData, position);
			position += dataformat.DataLength;

			plainText.Convert().CopyTo(arData, position);
			position += plainText.DataLength;

			htmlText.Convert().CopyTo(arData, position);
			position += htmlText.DataLength;

			compressionAlgorithm.Convert().CopyTo(arData, position);
			position += compressionAlgorithm.DataLength;

			encoding.Convert().CopyTo(arData, position);
			position += encoding.DataLength;

			plainTextBinary.Convert().CopyTo(arData, position);
			position += plainTextBinary.DataLength;

			htmlTextBinary.Convert().CopyTo(arData, position);
			return arData;
		}

		protected override void __Parse(byte[] data)
		{
			int position = 0;

			// Each field is parsed at the running position, and the position then moves by the
			// length the field reports, so a misread length shifts every later field.
			dataformat.Parse(data, position, dataformat.DataLength);
			position += dataformat.DataLength;

			plainText.Parse(data, position, plainText.DataLength);
			position += plainText.DataLength;

			htmlText.Parse(data, position, htmlText.DataLength);
			position += htmlText.DataLength;

			compressionAlgorithm.Parse(data, position, compressionAlgorithm.DataLength);
			position += compressionAlgorithm.DataLength;

			encoding.Parse(data, position, encoding.DataLength);
			position += encoding.DataLength;

			plainTextBinary.Parse(data, position, plainTextBinary.DataLength);
			position += plainTextBinary.DataLength;

			htmlTextBinary.Parse(data, position, htmlTextBinary.DataLength);

		}
	}
}
