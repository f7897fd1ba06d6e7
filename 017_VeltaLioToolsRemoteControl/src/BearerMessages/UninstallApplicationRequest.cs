/*
 * Requests removal of an application identified by a single Unicode string, which forms the whole
 * body.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class UninstallApplicationRequest : BearerRequestMessage
    {
        private STRING_UNICODE applicationName;

        public UninstallApplicationRequest()
        {
            this.classID = 0x23;
            this.applicationName = new STRING_UNICODE();
        }

        public string ApplicationName
        {
            get => this.applicationName.Data;
            set => this.applicationName.Data = value;
        }

        protected override byte[] __GetBytes()
        {
            // The buffer is sized from DataLength and filled from Convert(). BlockCopy throws if
            // Convert returns fewer bytes than DataLength.
            Byte[] byteArray = new byte[this.applicationName.DataLength];

            System.Buffer.BlockCopy(this.applicationName.Convert(), 0, byteArray, 0, this.applicationName.DataLength);

            return byteArray;
        }

        protected override void __Parse(byte[] data)
        {
            // A null body throws ArgumentNullException instead of leaving the name unchanged.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Parses from offset 0 with length 0, the same way the other Unicode string fields
            // here are parsed.
            this.applicationName.Parse(data, 0, 0);
        }
    }
}
