/*
 * Response to DeviceInfoExRequest with the same layout as the request: a compression algorithm
 * byte, then a raw device-info byte array. Serialization and parsing walk the two fields in the
 * same order, so the array always starts at compressionAlgorithm.DataLength. No compression or
 * decompression happens here. The bytes in DeviceInfoData are passed through as given, and the
 * algorithm only labels them.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DeviceInfoExResponse : Messages.BearerResponseMessage
    {
        public DeviceInfoExResponse (DeviceInfoExRequest req)
            : base(req)
        {
            compressionAlgorithm = new UINT_8();
            deviceInfoData = new ARRAY_RAWBYTE();
        }

        #region Public properties

        /// <summary>
        /// Gets or sets the compression algorithm.
        /// </summary>
        /// <value>The compression algorithm.</value>
        public CompressionAlgorithm CompressionAlgorithm
        {
            // Byte values with no named CompressionAlgorithm member come back as unnamed enum
            // values rather than failing.
            get { return (CompressionAlgorithm)Enum.ToObject(typeof(CompressionAlgorithm), compressionAlgorithm.Data); }
            set { compressionAlgorithm.Data = (byte)value; }
        }
		
        /// <summary>
        /// Gets or sets the device info data.
        /// </summary>
        /// <value>The device info data.</value>
        public byte[] DeviceInfoData
        {
            get { return deviceInfoData.Data; }
            set { deviceInfoData.Data = value; }
        }

        #endregion

        #region implementation

        protected override byte[] GetBearerResponseMsgBytes()
        {
            // The output length is the sum of both field lengths, taken after the properties are
            // set.
            byte[] data = new byte[compressionAlgorithm.DataLength
                + deviceInfoData.DataLength];
            Buffer.BlockCopy(compressionAlgorithm.Convert(), 0, data, 0,
			    compressionAlgorithm.DataLength);
            Buffer.BlockCopy(deviceInfoData.Convert(), 0, data,
			    compressionAlgorithm.DataLength, deviceInfoData.DataLength);
			
            return data;
        }
		
        /// <summary>
        /// Unlike the request, this does not check data for null before parsing.
        /// </summary>
        protected override void ParseBearerResponseMsg(byte[] data)
        {
            compressionAlgorithm.Parse (data, 0, 0);
            // The array offset is the algorithm field's length, mirroring
            // GetBearerResponseMsgBytes.
            deviceInfoData.Parse (data, compressionAlgorithm.DataLength, 0);
        }
        #endregion

        // fields
        readonly UINT_8 compressionAlgorithm;
        readonly ARRAY_RAWBYTE deviceInfoData;
    }
}
