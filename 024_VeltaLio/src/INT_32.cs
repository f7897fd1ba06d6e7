/*
 * Holds a 32-bit signed integer serialized as 4 bytes, most significant first; ARRAY_RAWBYTE and
 * STRING_UNICODE use it as their length prefix.
 */
using System;

namespace VeltaLio
{
    public class INT_32 : ApData<int>
    {
        int data = 0;
        public override ApDataType Type { get { return ApDataType.INT_32; } }
        public override byte[] Convert()
        {
            int index = 0;
            byte[] value = new byte[4];
            // data & 0xFF000000 is computed as long, so the top byte of a negative value shifts
            // down cleanly: -1 writes FF FF FF FF.
            value[index++] = (byte)((data & 0xFF000000) >> 24);
            value[index++] = (byte)((data & 0x00FF0000) >> 16);
            value[index++] = (byte)((data & 0x0000FF00) >> 8);
            value[index++] = (byte)(data & 0x000000FF);
            return value;
        }

        public override int Data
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
            get { return 4; }
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            // The length argument is ignored. Each masked term is a long, so the sum cannot wrap
            // before the final cast; bytes 80 00 00 01 sum to 0x80000001, which the unchecked cast
            // turns into -2147483647.
            var _int32 = (data[startIndex]     << 24) & 0xFF000000;
            var _int16 = (data[startIndex + 1] << 16) & 0x00FF0000;
            var _int8  = (data[startIndex + 2] << 8)  & 0x0000FF00;
            var _int   = (data[startIndex + 3]        & 0x000000FF);

            this.data = (int)(_int32 + _int16 + _int8 + _int);
        }

        public static implicit operator INT_32(int value)
        {
            return new INT_32() { Data = value };
        }

        public static implicit operator int(INT_32 value)
        {
            if (value != null)
                return value.Data;

            // A null instance converts to 0.
            return 0;
        }
    }
}
