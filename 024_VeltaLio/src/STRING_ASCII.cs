/*
 * Holds text written as ASCII bytes with no length prefix, so whoever reads it must pass the byte
 * count to Parse.
 */
using System;
using System.Text;

namespace VeltaLio
{
    public class STRING_ASCII : ApData<string>
    {
        string data = "";
        public override ApDataType Type { get { return ApDataType.STRING_ASCII; } }
        public override byte[] Convert()
        {
            return Encoding.ASCII.GetBytes(data);
        }

        public override string Data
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
                // Counts characters, which matches the byte count Convert writes for ASCII text,
                // since ASCII encoding emits one byte per character.
                return data.Length;
            }
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");
            
            // Decodes exactly length bytes; the one-argument Parse passes 0 and so yields an empty
            // string.
            this.data =  Encoding.ASCII.GetString(data, startIndex, length);
        }

        public static implicit operator STRING_ASCII(string value)
        {
            return new STRING_ASCII() { Data = value };
        }
    }
}
