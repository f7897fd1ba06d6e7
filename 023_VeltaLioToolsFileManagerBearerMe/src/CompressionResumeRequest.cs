/*
 * Carries a single session ID string as the whole body of the compression resume request.
 * __GetBytes returns the encoded string, and __Parse reads it back from offset 0 after rejecting a
 * null buffer.
 */
using System;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class CompressionResumeRequest : BearerRequestMessage
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();

        public CompressionResumeRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.COMPRESSION_RESUME;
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
