/*
 * Sends a security policy XML text as a byte payload and restores it on receipt. The text is
 * encoded as UTF-16 and optionally GZip-compressed according to CompressionAlgorithm, then written
 * after a one-field algorithm marker. Parsing reads the marker first because Decompress needs it
 * to choose how to decode the remaining bytes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// The SecurityPolicyRequest class defines the message to send an XML
	/// file from a helper to a client.
	/// </summary>
	/// <see cref="UINT_8"/>
	/// <see cref="ARRAY_RAWBYTE"/>
	/// <seealso cref="VeltaLio.Tools.Messages.BearerRequestMessage" />
	public class SecurityPolicyRequest : BearerRequestMessage
	{
		readonly UINT_8 compressionAlgorithm;
		readonly ARRAY_RAWBYTE securityPolicyXml;

		/// <summary>
		/// Initializes a new instace of the SecurityPolicyRequest class.
		/// </summary>
		public SecurityPolicyRequest()
		{
			classID = (byte)(BearerClasses.SecurityPolicyXml);
			compressionAlgorithm = new UINT_8();
			securityPolicyXml = new ARRAY_RAWBYTE();
		}

		// <see cref="BearerRequestMessage.__GetBytes"/>
		protected override byte[] __GetBytes()
		{
			// The payload is rebuilt from SecurityPolicyXml on every serialization, so setting the
			// text is enough; an empty or null text yields null data.
			securityPolicyXml.Data = Compress();
			var bytes = new Byte[compressionAlgorithm.DataLength + securityPolicyXml.DataLength];
			Buffer.BlockCopy(compressionAlgorithm.Convert(), 0, bytes, 0, compressionAlgorithm.DataLength);
			Buffer.BlockCopy(securityPolicyXml.Convert(), 0, bytes, compressionAlgorithm.DataLength, securityPolicyXml.DataLength);
			return bytes;
		}

		// <see cref="BearerRequestMessage.__Parse"/>
		protected override void __Parse(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			// The algorithm must be parsed before the XML bytes, since Decompress switches on it.
			compressionAlgorithm.Parse(data, 0, 0);
			securityPolicyXml.Parse(data, compressionAlgorithm.DataLength, 0);
			SecurityPolicyXml = Decompress();
		}

		/// <summary>
		/// Gets or sets the compression algorithm for SecurityPolicyRequest message.
		/// </summary>
		public CompressionAlgorithm CompressionAlgorithm
		{
			// Enum.ToObject accepts any byte, so a value outside the enum's members becomes an
			// unnamed enum value and later reaches the NotSupportedException branches.
			get { return (CompressionAlgorithm)Enum.ToObject(typeof(CompressionAlgorithm), compressionAlgorithm.Data); }
			set { compressionAlgorithm.Data = (byte)value; }
		}

		/// <summary>
		/// The actual security policy xml.
		/// </summary>
		public string SecurityPolicyXml { get; set; }

		byte[] Compress()
		{
			if (string.IsNullOrEmpty(SecurityPolicyXml))
			{
				return null;
			}
			// Encoding.Unicode is UTF-16 little-endian, so each character takes at least two
			// bytes; Decompress must use the same encoding.
			var rawBytes = Encoding.Unicode.GetBytes(SecurityPolicyXml);
			switch (CompressionAlgorithm)
			{
				case CompressionAlgorithm.None:
					return rawBytes;
				case CompressionAlgorithm.GZip:
					return GZipCompress(rawBytes);
				default:
					throw new NotSupportedException(CompressionAlgorithm.ToString());
			}
		}

		string Decompress()
		{
			if (securityPolicyXml.Data == null)
			{
				return null;
			}
			switch (CompressionAlgorithm)
			{
				case CompressionAlgorithm.None:
					return Encoding.Unicode.GetString(securityPolicyXml.Data, 0, securityPolicyXml.Data.Length);
				case CompressionAlgorithm.GZip:
					{
						var data = GZipDecompress(securityPolicyXml.Data);
						return Encoding.Unicode.GetString(data);
					}
				default:
					throw new NotSupportedException(CompressionAlgorithm.ToString());
			}
		}

		static Byte[] GZipDecompress(Byte[] data)
		{
			using (var resultStream = new MemoryStream())
			{
				using (var dataStream = new MemoryStream(data))
				using (var gzipStream = new GZipStream(dataStream, CompressionMode.Decompress))
				{
					// The whole decompressed output is buffered in memory before it is returned.
					gzipStream.CopyTo(resultStream);
				}

				return resultStream.ToArray();
			}
		}

		static Byte[] GZipCompress(Byte[] data)
		{
			using (var resultStream = new MemoryStream())
			{
				using (var dataStream = new MemoryStream(data))
				using (var gzipStream = new GZipStream(resultStream, CompressionMode.Compress))
				{
					dataStream.CopyTo(gzipStream);
				}

				// Disposing the GZipStream flushes the final compressed block and also closes
				// resultStream; MemoryStream.ToArray still returns its contents after closing, so
				// the result is complete.
				return resultStream.ToArray();
			}
		}
	}
}
