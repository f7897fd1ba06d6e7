/*
 * Asks to abort a file copy by session ID. The encoded session ID string is the entire body:
 * __GetBytes writes it, and __Parse reads it back from offset 0 after rejecting a null buffer.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileCopyAbortRequest : VeltaLio.Tools.Messages.BearerRequestMessage
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();

        public FileCopyAbortRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.FILE_COPY_ABORT;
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
            return this.sessionID.Convert();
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
