/*
 * Requests speech output with a body of two Unicode strings, text then language, followed by three
 * single-byte settings: pitch, speed and queue mode. The constructor defaults pitch and speed to 4
 * and queue mode to 1. __GetBytes and __Parse advance a running index by each field's DataLength
 * in the same order. That keeps the layout in step only while that order matches.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class TextToSpeechRequest : BearerRequestMessage
    {
        /// <summary>
        /// The fields are not readonly, but within this class only the constructor assigns them.
        /// </summary>
        private STRING_UNICODE text;
        private STRING_UNICODE language;
        private UINT_8 pitch;
        private UINT_8 speed;
        private UINT_8 queueMode;
        public TextToSpeechRequest()
        {
            this.classID = 0x38;
            this.language = new STRING_UNICODE();
            this.text = new STRING_UNICODE();
            // The defaults are built by converting a byte straight to UINT_8, unlike the strings,
            // which are created with new.
            this.pitch = (UINT_8)(byte)4;
            this.speed = (UINT_8)(byte)4;
            this.queueMode = (UINT_8)(byte)1;
        }

        public String Text
        {
            get => this.text.Data;
            set => this.text.Data = value;
        }

        public String Language
        {
            get => this.language.Data;
            set => this.language.Data = value;
        }

        public byte Pitch
        {
            get => this.pitch.Data;
            set => this.pitch.Data = value;
        }

        public byte Speed
        {
            get => this.speed.Data;
            set => this.speed.Data = value;
        }

        public byte QueueMode
        {
            get => this.queueMode.Data;
            set => this.queueMode.Data = value;
        }

        protected override byte[] __GetBytes()
        {
            // The buffer is the sum of all five DataLengths. The strings come first, so the byte
            // settings follow at an offset that depends on how long the strings are.
            Byte[] byteArray = new byte[this.text.DataLength + this.language.DataLength + this.pitch.DataLength + this.speed.DataLength + this.queueMode.DataLength];

            int currentIndex = 0;

            System.Buffer.BlockCopy(this.text.Convert(), 0, byteArray, currentIndex, this.text.DataLength);

            currentIndex += this.text.DataLength;

            System.Buffer.BlockCopy(this.language.Convert(), 0, byteArray, currentIndex, this.language.DataLength);

            currentIndex += this.language.DataLength;

            System.Buffer.BlockCopy(this.pitch.Convert(), 0, byteArray, currentIndex, this.pitch.DataLength);

            currentIndex += this.pitch.DataLength;

            System.Buffer.BlockCopy(this.speed.Convert(), 0, byteArray, currentIndex, this.speed.DataLength);

            currentIndex += this.speed.DataLength;

            System.Buffer.BlockCopy(this.queueMode.Convert(), 0, byteArray, currentIndex, this.queueMode.DataLength);

            return byteArray;
        }

        protected override void __Parse(byte[] data)
        {
            // Unlike several messages here that skip a null body, this one throws
            // ArgumentNullException.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            Int32 currentIndex = 0;

            // Every Parse call passes length 0. The next offset comes from the field's DataLength
            // after parsing, so the size the text parses to decides where language begins, and so
            // on down to queue mode.
            this.text.Parse(data, currentIndex, 0);

            currentIndex += this.text.DataLength;

            this.language.Parse(data, currentIndex, 0);

            currentIndex += this.language.DataLength;

            this.pitch.Parse(data, currentIndex, 0);

            currentIndex += this.pitch.DataLength;

            this.speed.Parse(data, currentIndex, 0);

            currentIndex += this.speed.DataLength;

            this.queueMode.Parse(data, currentIndex, 0);
        }
    }
}
