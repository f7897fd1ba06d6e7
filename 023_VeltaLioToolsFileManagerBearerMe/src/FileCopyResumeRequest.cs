/*
 * Asks to resume a file copy session, and the body is just the session ID string. __GetBytes
 * copies the converted string into a buffer of its DataLength, and __Parse reads it from offset 0
 * after rejecting a null buffer.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileCopyResumeRequest : VeltaLio.Tools.Messages.BearerRequestMessage
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();

        public FileCopyResumeRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.FILE_COPY_RESUME;
        }

        public string SessionID
        {
            get
            {
                return this.sessionID.Data;
            }
            set
            {
                this.sessionID.Data = value;
            }
        }

        protected override byte[] __GetBytes()
        {
            byte[] data = new byte[this.sessionID.DataLength];

            System.Buffer.BlockCopy(this.sessionID.Convert(), 0, data, 0, this.sessionID.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.sessionID.Parse(data, 0, 0);
        }
    }
}
