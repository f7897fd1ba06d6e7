/*
 * Replies to a TextToSpeechRequest with a body that is one unsigned byte of status.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class TextToSpeechResponse : BearerResponseMessage
    {
        private UINT_8 status;

        public TextToSpeechResponse(TextToSpeechRequest req)
            : base(req)
        {
            this.status = new UINT_8();
        }

        public byte Status
        {
            get => this.status.Data;
            // The setter replaces the UINT_8 wrapper through a byte conversion instead of setting
            // .Data, which is why the field cannot be readonly.
            set => this.status = (UINT_8)value;
        }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            Byte[] byteArray = null;

            // The buffer is sized from the status wrapper's DataLength, so its length follows that
            // type.
            byteArray = new Byte[this.status.DataLength];
            System.Buffer.BlockCopy(this.status.Convert(), 0, byteArray, 0, this.status.DataLength);
            return byteArray;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // Parses from offset 0 with length 0, the same way the request parses its byte fields.
            this.status.Parse(data, 0, 0);
        }
    }
}
