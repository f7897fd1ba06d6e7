/*
 * Holds an unsigned 32-bit integer serialized as 4 bytes, most significant first, the same layout
 * INT_32 uses.
 */
using System;

namespace VeltaLio
{
    public class UINT_32 : ApData<UInt32>
    {
        UInt32 data = 0;
        public override ApDataType Type { get { return ApDataType.UINT_32; } }
        public override byte[] Convert()
        {
            int index = 0;
            byte[] value = new byte[4];
            // Example: 0x01020304 writes 01 02 03 04.
            value[index++] = (byte)((data & 0xFF000000) >> 24);
            value[index++] = (byte)((data & 0x00FF0000) >> 16);
            value[index++] = (byte)((data & 0x0000FF00) >> 8);
            value[index++] = (byte)(data & 0x000000FF);
            return value;
        }

        public override uint Data
        {
            get { return data; }
            set { data = value; }
        }

        public override int DataLength
        {
            get { return 4; }
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            // byte << 24 is computed as int and comes out negative for a top byte of 0x80 or more;
            // the cast to uint reinterprets those bits, so 80 00 00 00 gives 0x80000000, which is
            // 2147483648.
            var uint32 = (uint)(data[startIndex]     << 24) & 0xFF000000;
            var uint16 = (uint)(data[startIndex + 1] << 16) & 0x00FF0000;
            var uint8  = (uint)(data[startIndex + 2] << 8 ) & 0x0000FF00;
            var uint1  = (uint)(data[startIndex + 3]      ) & 0x000000FF;

            // The four terms occupy separate bytes, so the sum never carries. The length argument
            // is ignored.
            this.data = uint32 + uint16 + uint8 + uint1;
        }

        public static implicit operator UINT_32(UInt32 value)
        {
            return new UINT_32() { Data = value };
        }

        public static implicit operator UInt32(UINT_32 value)
        {
            if (value != null)
                return value.Data;

            // A null instance converts to 0.
            return 0;
        }
    }
}
