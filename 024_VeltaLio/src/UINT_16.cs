/*
 * Holds an unsigned 16-bit integer serialized as 2 bytes, high byte first, the same layout INT_16
 * uses.
 */
using System;

namespace VeltaLio
{
    public class UINT_16 : ApData<UInt16>
    {
        UInt16 data = 0;
        public override ApDataType Type { get { return ApDataType.UINT_16; } }


        public override byte[] Convert()
        {
            int index = 0;
            byte[] value = new byte[2];
            // Example: 0x1234 writes 12 34, and 65535 writes FF FF.
            value[index++] = (byte)((data & 0xFF00) >> 8);
            value[index++] = (byte)(data & 0x00FF);
            return value;
        }

        public override UInt16 Data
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

            // The length argument is ignored. The shifted high byte is masked to 0xFF00 and the
            // low byte added, so bytes 12 34 give 0x1234; both parts are non-negative, so no sign
            // handling is needed.
            this.data = (ushort)((data[startIndex] << 8) & 0xFF00);
            this.data += (ushort)(data[startIndex + 1] & 0x00FF);
        }

        public static implicit operator UINT_16(UInt16 value)
        {
            return new UINT_16() { Data = value };
        }

        public static implicit operator UInt16(UINT_16 value)
        {
            if (value != null)
                return value.Data;

            // A null instance converts to 0.
            return 0;
        }
    }
}
