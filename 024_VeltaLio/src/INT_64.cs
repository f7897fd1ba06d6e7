/*
 * Holds a 64-bit signed integer serialized as 8 bytes, most significant first; DATETIME uses it
 * for its count.
 */
using System;

namespace VeltaLio
{
    public class INT_64 : ApData<long>
    {
        long data = 0;
        public override ApDataType Type { get { return ApDataType.INT_64; } }

        public override byte[] Convert()
        {
            int index = 0;
            byte[] value = new byte[8];
            // Shifting as ulong keeps a negative value's sign bits from spreading, so -1 becomes
            // eight FF bytes and 256 becomes 00 00 00 00 00 00 01 00.
            ulong t = (ulong)data;
            value[index++] = (byte)((t & 0xFF00000000000000) >> 56);
            value[index++] = (byte)((t & 0x00FF000000000000) >> 48);
            value[index++] = (byte)((t & 0x0000FF0000000000) >> 40);
            value[index++] = (byte)((t & 0x000000FF00000000) >> 32);
            value[index++] = (byte)((t & 0x00000000FF000000) >> 24);
            value[index++] = (byte)((t & 0x0000000000FF0000) >> 16);
            value[index++] = (byte)((t & 0x000000000000FF00) >> 8);
            value[index++] = (byte)(t  & 0x00000000000000FF);
            return value;
        }

        public override long Data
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
            get { return 8; }
        }

        /// <summary>
        /// Reads exactly 8 bytes from startIndex; the length argument is ignored.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            
            // Each byte is masked and widened to long before shifting, so the shift happens in 64
            // bits; a top byte of 0x80 or more shifted by 56 lands in the sign bit and makes the
            // result negative, so eight FF bytes give -1.
            var _int64 = (long)(data[startIndex] & 0xff) << 56;
            var _int48 = (long)(data[startIndex+1] & 0xff) << 48;
            var _int40 = (long)(data[startIndex+2] & 0xff) << 40;            
            var _int32 = (long)(data[startIndex+3] & 0xff) << 32;
            var _int24 = (long)(data[startIndex+4] & 0xff) << 24;
            var _int16 = (long)(data[startIndex+5] & 0xff) << 16;
            var _int8  = (long)(data[startIndex+6] & 0xff) << 8;
            var _int   = (long)(data[startIndex+7] & 0xff);

            // The terms occupy separate bytes, so adding them equals OR-ing them and no carry can
            // occur.
            this.data = _int64 + _int48 + _int40 + _int32 + _int24 + _int16 + _int8 + _int;
        }

        public static implicit operator INT_64(long value)
        {
            return new INT_64() { Data = value };
        }

        public static implicit operator long(INT_64 value)
        {
            if (value != null)
                return value.Data;

            return 0;
        }
    }
}
