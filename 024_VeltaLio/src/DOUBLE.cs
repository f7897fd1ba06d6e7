/*
 * Holds a double serialized as its 8 IEEE 754 bytes through BitConverter, which writes them in the
 * machine's byte order, not high byte first like the integer types here.
 */
using System;

namespace VeltaLio
{
    public class DOUBLE : ApData<double>
    {
        double data = default(double);

        public override ApDataType Type { get { return ApDataType.DOUBLE; } }

        public override byte[] Convert()
        {
            return BitConverter.GetBytes(this.data);
        }

        public override double Data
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
        /// Reads 8 bytes at startIndex; the length argument is ignored.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            this.data = BitConverter.ToDouble(data, startIndex);
        }

        public static implicit operator DOUBLE(double value)
        {
            return new DOUBLE() { Data = value };
        }

        public static implicit operator double (DOUBLE value)
        {
            if (value != null)
                return value.Data;

            // A null instance converts to 0.
            return 0;
        }
    }
}
