/*
 * Wraps a raw byte array as a protocol value with no length prefix, so the serialized form is just
 * the bytes and whoever parses it must supply how many to take.
 */
using System;

namespace VeltaLio
{
    public class ARRAY_BYTE : ApData<byte[]>
    {        
        byte[] data = null;
        public override ApDataType Type { get { return ApDataType.ARRAY_BYTE; } }
        /// <summary>
        /// Returns an empty array when nothing is set, while Data still returns null; otherwise it
        /// returns the stored array itself, not a copy.
        /// </summary>
        public override byte[] Convert()
        {
            if (data == null)
            {
                return new byte[0];
            }
            return data;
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
            }
        }

        public override int DataLength
        {
            get
            {
                return (data == null ? 0 : data.Length);
            }
        }

        /// <summary>
        /// Copies exactly length bytes from startIndex; the one-argument Parse passes 0, which
        /// yields an empty array.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            this.data = new byte[length];
            for (int i = 0; i < length; i++)
                this.data[i] = data[startIndex + i];
        }
    }
}
