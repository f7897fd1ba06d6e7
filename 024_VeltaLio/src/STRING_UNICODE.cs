/*
 * Holds text as UTF-16 code units written high byte first, behind a four-byte big-endian prefix
 * that counts its own 4 bytes plus the text bytes. The Data setter keeps the prefix in step with
 * the text, and Convert, DataLength and __Parse all take the total from that prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VeltaLio
{
    public class STRING_UNICODE : ApData<string>
    {
        INT_32 dataLen = new INT_32();
        string text = "";

        public STRING_UNICODE()
        {
            // The prefix starts at 4, so an unset value serializes as 00 00 00 04 and parses back
            // as an empty string.
            dataLen.Data = dataLen.DataLength;
        }

        public override ApDataType Type { get { return ApDataType.STRING_UNICODE; } }

        public override byte[] Convert()
        {
            var buffer = new byte[dataLen.Data];
            dataLen.Convert().CopyTo(buffer, 0);
            // A null text writes only the prefix, which the setter has left at 4.
            if(text != null)
                GetBytes().CopyTo(buffer, dataLen.DataLength);
            return buffer;
        }

        public override string Data
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                // The count is two bytes per UTF-16 unit, so a surrogate pair adds 4. Example:
                // "Hi" sets 8, and Convert writes 00 00 00 08 00 48 00 69.
                dataLen.Data = dataLen.DataLength + (value == null ? 0 : value.Length * 2);
            }
        }

        public override int DataLength
        {
            get { return dataLen.Data; }
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data is Null");

            if (data.Length < (startIndex + dataLen.DataLength))
                throw new Exception("Insufficient Data Length");

            var index = startIndex;
            // The length argument is ignored; how many bytes follow comes from the prefix.
            this.dataLen.Parse(data, index, dataLen.DataLength);
            var remLen = dataLen.Data - dataLen.DataLength;
            if (remLen > 0)
            {
                index += dataLen.DataLength;                
                if (remLen > data.Length - index)
                    throw new Exception("Insufficient Data Length");
                var buffer = new byte[remLen];
                Buffer.BlockCopy(data, index, buffer, 0, remLen);
                text = GetString(buffer);
            }
            else
                text = string.Empty;
        }

        private byte[] GetBytes()
        {
            var str = text.ToCharArray();
            var buffer = new byte[str.Length * 2];
            int index = 0;
            for (int i = 0; i < str.Length; i++) 
            {
                UInt16 temp = str[i];
                buffer[index]   = (byte)((temp & 0xFF00 )>> 8);
                buffer[index+1] = (byte)temp;
                index += 2;
            }
            return buffer;
        }

        private string GetString(byte[] bytes)
        {
            // An odd byte count drops the last byte, because only whole pairs become chars.
            var str = new char[bytes.Length/2];
            int index = 0;
            for (int i = 0; i < str.Length; i++) 
            {
                // Each pair is read high byte first to match GetBytes, so 00 48 becomes 'H'.
                UInt16 temp = (UInt16)((bytes[index] << 8) + bytes[index + 1]);
                str[i] = (char)temp;
                index += 2;
            }
            return new string(str);
        }

        public static implicit operator STRING_UNICODE(string value)
        {
            return new STRING_UNICODE() { Data = value };
        }

        public static implicit operator string(STRING_UNICODE value)
        {
            if (value != null)
                return value.Data;
            return null;
        }
    }
}
