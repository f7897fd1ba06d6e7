/*
 * Serializes a byte array behind a four-byte big-endian length prefix held in an INT_32, where the
 * prefix counts its own 4 bytes plus the payload. The Data setter keeps the prefix in step with
 * the array, so DataLength, Convert and __Parse all take the total from the prefix and not from
 * the array.
 */
using System;

namespace VeltaLio
{
    public class ARRAY_RAWBYTE : ApData<byte[]>
    {
        INT_32 dataLen = null;
        byte[] data = null;

        /// <summary>
        /// The prefix starts at 4, the prefix alone, so an empty value serializes as 00 00 00 04.
        /// </summary>
        public ARRAY_RAWBYTE() 
        {
            dataLen = new INT_32();
            dataLen.Data = dataLen.DataLength;       
        }

        public override ApDataType Type { get { return ApDataType.ARRAY_RAWBYTE; } }
        public override byte[] Convert()
        {           
            byte[] value = new byte[dataLen.Data];
            Buffer.BlockCopy(dataLen.Convert(), 0, value, 0, dataLen.DataLength);
                               
            if (data != null)
            {
                Buffer.BlockCopy(data, 0, value, dataLen.DataLength, data.Length);
            }

            return value;
        }

        public override byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
                // Example: a 3-byte array sets the prefix to 7, and Convert then yields 00 00 00
                // 07 followed by the three bytes.
                dataLen.Data = dataLen.DataLength + (value == null ? 0 : value.Length);
            }
        }

        public override int DataLength
        {
            get { return dataLen.Data; }
        }

        /// <summary>
        /// The length argument is ignored; how many bytes follow comes from the prefix read at
        /// startIndex.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            if (data.Length < (startIndex + dataLen.DataLength))
                throw new Exception("Insufficient Data Length");

            var index = startIndex;
            this.dataLen.Parse(data, index);
            index += this.dataLen.DataLength;           
            var remainingLength = dataLen.Data - dataLen.DataLength;
            // A prefix of 4 or less leaves nothing to read, and the payload becomes null rather
            // than an empty array.
            if (remainingLength > 0)
            {
                if (remainingLength > data.Length - index)
                    throw new Exception("Insufficient Data Length");

                this.data = new byte[remainingLength];
                Buffer.BlockCopy(data, index, this.data, 0, remainingLength);
            }
            else
            {
                this.data = null;
            }
        }

        public static implicit operator ARRAY_RAWBYTE(byte[] value)
        {
            return new ARRAY_RAWBYTE() { Data = value };
        }

        public static implicit operator byte[](ARRAY_RAWBYTE value)
        {
            if (value != null)
                return value.Data;

            return null;
        }
    }
}
