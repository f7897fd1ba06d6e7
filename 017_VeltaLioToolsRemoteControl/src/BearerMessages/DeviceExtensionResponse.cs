/*
 * Answers a DeviceExtensionRequest by carrying one DeviceExtension object as XML, which may be
 * GZip-compressed. The payload starts with the compression algorithm field, and what follows
 * depends on its value. When an algorithm is set, a raw byte array holds the compressed UTF-16
 * XML. When it is NONE, a Unicode string field holds the XML itself. GetBearerResponseMsgBytes
 * serializes the Extension property at send time, so CompressionAlgorithm must be set before
 * serializing. ParseBearerResponseMsg reads the algorithm first and then rebuilds Extension from
 * the field that value selects.
 */
using System;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using VeltaLio.Serialization;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DeviceExtensionResponse : BearerResponseMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="req">The original request</param>
        public DeviceExtensionResponse(DeviceExtensionRequest req)
            : base(req)
        {
            // Each wire field gets its own instance. The string and array fields are alternatives,
            // and only one of them is written per message.
            deviceExtensionXML = new STRING_UNICODE();
            compressionAlgorithm = new UINT_8();
            compressedXml = new ARRAY_RAWBYTE();
        }

        /// <summary>
        /// The compression algorithm for the Device Info if one is set
        /// </summary>
        public CompressionAlgorithm CompressionAlgorithm
        {
            // Enum.ToObject accepts any stored byte without validation. A value with no matching
            // member reaches the default branch of Compress or Decompress and throws
            // NotSupportedException there.
            get { return (CompressionAlgorithm)Enum.ToObject(typeof(CompressionAlgorithm), compressionAlgorithm.Data); }
            // The cast to byte keeps only the low eight bits of the enum value, which matches the
            // one-byte field.
            set { compressionAlgorithm.Data = (byte)value; }
        }	

        /// <summary>
        /// the device extension requested
        /// </summary>
        public DeviceExtension Extension
        {
            get { return extension; }
            set { extension = value; }
        }

        #region implementation

        private byte[] Compress()
        {
            // With no Extension set, there is nothing to compress, and the caller stores null in
            // the array field.
            if (extension == null)
                return null;

            // The XML text is encoded as UTF-16 (Encoding.Unicode). Decompress uses the same
            // encoding to turn the bytes back into a string, so the two must stay in step.
            String input = Serialization.Xml.Serialize(extension);
            byte[] data = Encoding.Unicode.GetBytes(input);

            switch(CompressionAlgorithm)
            {
                case CompressionAlgorithm.NONE:
                    // GetBearerResponseMsgBytes only calls this method when the algorithm is not
                    // NONE, so this branch is not reached from there.
                    return null;

                case CompressionAlgorithm.GZIP:
                    return MessageUtil.GZipCompress(data);

                default:
                    throw new System.NotSupportedException(CompressionAlgorithm.ToString());
            }
        }

        private DeviceExtension Decompress()
        {
            byte[] data;

            // A message whose compressed array is null produces a null Extension rather than an
            // exception.
            if (compressedXml.Data == null)
                return null;

            switch (CompressionAlgorithm)
            {
                case CompressionAlgorithm.NONE:
                    return null;

                case CompressionAlgorithm.GZIP:
                    data = MessageUtil.GZipDecompress(compressedXml.Data);
                    // Decompression and decoding run in the reverse order of Compress: GZip first,
                    // then UTF-16 bytes to text, then XML to object.
                    return Serialization.Xml.Deserialize<DeviceExtension>(Encoding.Unicode.GetString(data));

                default:
                    throw new System.NotSupportedException(CompressionAlgorithm.ToString());
            }
        }

        /// <summary>
        /// Builds the payload as the algorithm field followed by one body field. The body's offset
        /// always equals compressionAlgorithm.DataLength.
        /// </summary>
        protected override byte[] GetBearerResponseMsgBytes()
        {
            byte[] ret;

            // check for compression
            if (CompressionAlgorithm != CompressionAlgorithm.NONE)
            {
                // Compression runs here rather than when Extension is assigned, so any change to
                // Extension before sending is included.
                compressedXml.Data = Compress();

                // create and copy data
                ret = new byte[compressionAlgorithm.DataLength + compressedXml.DataLength];
                // The algorithm field is written first because ParseBearerResponseMsg must read it
                // before it can tell which body field follows.
                Buffer.BlockCopy(this.compressionAlgorithm.Convert(), 0, ret, 0, compressionAlgorithm.DataLength);
                Buffer.BlockCopy(this.compressedXml.Convert(), 0, ret, compressionAlgorithm.DataLength, compressedXml.DataLength);
            }
            else // send non-compressed response
            {
                // On the uncompressed path, the XML is stored in the string field, which encodes
                // it as Unicode text.
                this.deviceExtensionXML.Data = Serialization.Xml.Serialize(extension);

                ret = new byte[compressionAlgorithm.DataLength + deviceExtensionXML.DataLength];
                Buffer.BlockCopy(this.compressionAlgorithm.Convert(), 0, ret, 0, compressionAlgorithm.DataLength);
                Buffer.BlockCopy(this.deviceExtensionXML.Convert(), 0, ret, compressionAlgorithm.DataLength, deviceExtensionXML.DataLength);
            }

            return ret;
        }

        /// <summary>
        /// Parsing must read the algorithm byte before anything else. Its value decides whether the
        /// rest is decompressed or read directly as a Unicode XML string.
        /// </summary>
        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // extract compression algo
            compressionAlgorithm.Parse(data, 0, 0);

            // check if a compression algorithm is set
            if (CompressionAlgorithm != CompressionAlgorithm.NONE)
            {
                // get the compressed data
                compressedXml.Parse(data, compressionAlgorithm.DataLength, 0);

                // decompress
                extension = Decompress();
            }
            else
            {
                // get the non-compressed xml
                deviceExtensionXML.Parse(data, compressionAlgorithm.DataLength, 0);
                // The XML string is deserialized straight into a DeviceExtension, with no
                // decompression step.
                extension = Serialization.Xml.Deserialize<DeviceExtension>(deviceExtensionXML.Data);
            }
        }

        readonly STRING_UNICODE deviceExtensionXML;
        readonly UINT_8 compressionAlgorithm;
        readonly ARRAY_RAWBYTE compressedXml;
        /// <summary>
        /// Extension is the only state that is not a wire field. It is rebuilt on every parse and
        /// re-serialized on every send.
        /// </summary>
        DeviceExtension extension;

        #endregion
    }
}
