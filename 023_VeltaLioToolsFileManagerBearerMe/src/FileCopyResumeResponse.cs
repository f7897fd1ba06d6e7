/*
 * Replies to a file copy resume request with the session ID and a 64-bit segment offset, both
 * after the shared status and message. The session ID is echoed from the request when one is
 * given. The caller sets Offset before serializing, or reads it after parsing.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileCopyResumeResponse : FileManagerCommandResponse
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();
        INT_64 segmentOffset = new INT_64();

        public FileCopyResumeResponse(FileCopyResumeRequest req)
            : base(req)
        {
            this.classID = (byte)FileManagerClassID.FILE_COPY_RESUME;

            if (req != null)
            {
                this.sessionID.Data = req.SessionID;
            }
        }

        public string SessionID
        {
            get
            {
                return this.sessionID.Data;
            }
        }

        public long Offset
        {
            get
            {
                return this.segmentOffset.Data;
            }
            set
            {
                this.segmentOffset.Data = value;
            }
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            byte[] data = new byte[this.sessionID.DataLength + this.segmentOffset.DataLength];

            System.Buffer.BlockCopy(this.sessionID.Convert(), 0, data, 0, this.sessionID.DataLength);

            System.Buffer.BlockCopy(this.segmentOffset.Convert(), 0, data,
                this.sessionID.DataLength, this.segmentOffset.DataLength);

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.sessionID.Parse(data, startIndex, 0);
            // The offset starts immediately after the parsed session ID, so the ID's DataLength
            // must reflect the parsed string before this line runs.
            this.segmentOffset.Parse(data, startIndex + this.sessionID.DataLength, 0);
        }
    }
}
