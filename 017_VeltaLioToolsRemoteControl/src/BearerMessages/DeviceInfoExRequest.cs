/*
 * Request class 42, carrying a compression algorithm byte followed by a raw device-info byte
 * array. __GetBytes writes the two fields back to back. __Parse reads them in the same order,
 * taking the array's offset from the algorithm field's length. The properties are thin wrappers
 * over the two fields, so values set before sending are exactly what gets serialized.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DeviceInfoExRequest : BearerRequestMessage
    {
        readonly UINT_8 compressionAlgorithm;
        readonly ARRAY_RAWBYTE deviceInfoData;

        public DeviceInfoExRequest()
        {
			classID = 42;
			compressionAlgorithm = new UINT_8 ( );
			deviceInfoData = new ARRAY_RAWBYTE ( );
		}

        #region implementation

        protected override byte[] __GetBytes()
        {
            // The buffer size is the sum of both fields' lengths, so it grows with the array
            // contents.
            byte[] data = new byte[compressionAlgorithm.DataLength
                + deviceInfoData.DataLength];
			
            Buffer.BlockCopy(compressionAlgorithm.Convert(), 0, data, 0,
                compressionAlgorithm.DataLength);
            Buffer.BlockCopy(deviceInfoData.Convert(), 0, data,
                compressionAlgorithm.DataLength,
                deviceInfoData.DataLength);
			
            return data;
        }

        protected override void __Parse(byte[] data)
        {
            // Null input is rejected before either field is touched.
            if (data == null)
                throw new ArgumentNullException("data");
			
            compressionAlgorithm.Parse(data, 0, 0);
            // The array starts right after the algorithm field, at the same offset __GetBytes
            // used.
            deviceInfoData.Parse(data, compressionAlgorithm.DataLength, 0);
        }

        #endregion

        #region Public properties

        public CompressionAlgorithm CompressionAlgorithm
        {
            // Enum.ToObject keeps byte values that have no named member instead of throwing.
            get { return (CompressionAlgorithm)Enum.ToObject(typeof(CompressionAlgorithm), compressionAlgorithm.Data); }
            set { compressionAlgorithm.Data = (byte)value; }
        }

        public byte[] DeviceInfoData
        {
            get { return deviceInfoData.Data; }
            set { deviceInfoData.Data = value; }
        }

        #endregion
    }
}
