/*
 * Holds text in the same format as STRING_ASCII under a different type code; the text is stored
 * and written as it stands, and no base64 encoding or decoding happens here.
 */
using System;
using System.Text;

namespace VeltaLio
{
    public class STRING_BASE64 : ApData<string>
    {
        string data = "";
        public override ApDataType Type { get { return ApDataType.STRING_BASE64; } }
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
                return data.Length;
            }
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            // Reads exactly length bytes as ASCII, because no prefix records how many there are.
            this.data = Encoding.ASCII.GetString(data, startIndex, length);
        }
    }
}
