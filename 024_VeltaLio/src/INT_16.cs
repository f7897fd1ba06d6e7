/*
 * Holds a 16-bit signed integer serialized as 2 bytes, high byte first.
 */
using System;

namespace VeltaLio
{
    public class INT_16 : ApData<short>
    {
        short data = 0;
        public override ApDataType Type { get { return ApDataType.INT_16; } }


        public override byte[] Convert()
        {
            int index = 0;
            byte[] value = new byte[2];
            // Masking the int-promoted value with 0xFF00 keeps the sign bits out, so -2 (0xFFFE)
            // writes FF FE.
            value[index++] = (byte)((data & 0xFF00) >> 8);
            value[index++] = (byte)(data & 0x00FF);
            return value;
        }

        public override short Data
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
            get { return 2; }
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            // The length argument is ignored. The shifted high byte is cast back to short without
            // overflow checking, so FF becomes -256, and adding the low byte FE (254) then gives
            // -2.
            this.data = (short)((data[startIndex] << 8) & 0xFF00);
            this.data += (short)(data[startIndex + 1] & 0x00FF);
        }

        public static implicit operator INT_16(short value)
        {
            return new INT_16() { Data = value };
        }

        public static implicit operator short(INT_16 value)
        {
            if (value != null)
                return value.Data;

            // A null instance converts to 0.
            return 0;
        }
    }
}
