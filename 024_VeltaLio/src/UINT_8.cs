/*
 * Holds a single byte serialized as itself; DATETIME uses it for its epoch code.
 */
using System;

namespace VeltaLio
{
    public class UINT_8 : ApData<byte>
    {
        byte data;
        /// <summary>
        /// The wrapped value starts at 0 until Data is set or Parse runs.
        /// </summary>
        public UINT_8()
        {
            data = 0x00;
        }

        public override byte[] Convert()
        {
            return new byte[] { data };
        }

        public override byte Data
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

        public override ApDataType Type { get { return ApDataType.UINT_8; } }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            // Reads the one byte at startIndex; the length argument is ignored.
            this.data = data[startIndex];
        }

        public override int DataLength
        {
            get { return 1; }
        }

        public static implicit operator UINT_8(byte value)
        {
            return new UINT_8() { Data = value };
        }

        public static implicit operator byte(UINT_8 value)
        {
            if (value != null)
                return value.Data;

            // A null instance converts to 0.
            return 0;
        }
    }
}
