/*
 * Replies to an UninstallApplicationRequest with a one-byte result code followed by a Unicode
 * message string. ResponseCode converts between that byte and UninstallationResponseCode. Both
 * parsing and writing place the message right after the result byte.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class UninstallApplicationResponse : BearerResponseMessage
    {
        private UINT_8 result;
        private STRING_UNICODE message;

        public UninstallApplicationResponse(UninstallApplicationRequest req)
            : base(req)
        {
            this.result = new UINT_8();
            this.message = new STRING_UNICODE();
        }

        public UninstallationResponseCode ResponseCode
        {
            // Enum.ToObject accepts a byte that matches no named member. An unknown code therefore
            // comes back as an unnamed enum value rather than throwing.
            get => (UninstallationResponseCode)Enum.ToObject(typeof(UninstallationResponseCode), this.result.Data);
            // The enum value is cast to byte before storing, so only its low 8 bits are kept.
            set => this.result.Data = (byte)value;
        }

        public String Message
        {
            get => this.message.Data;
            set => this.message.Data = value;
        }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            Byte[] byteArray = null;

            byteArray = new Byte[this.result.DataLength +
                                 this.message.DataLength];

            System.Buffer.BlockCopy(this.result.Convert(), 0, byteArray, 0, this.result.DataLength);

            System.Buffer.BlockCopy(this.message.Convert(), 0, byteArray, this.result.DataLength, this.message.DataLength);

            return byteArray;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            this.result.Parse(data, 0, 0);

            // The message starts at result.DataLength, immediately after the result code. The same
            // offset is used when writing.
            this.message.Parse(data, this.result.DataLength, 0);
        }
    }
}
