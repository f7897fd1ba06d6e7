/*
 * Answers a commit with the same session ID, offset and hash layout as the request, placed after
 * the shared status and message. The constructor copies the session ID and offset from the request
 * but leaves the hash to be set through MD5Hash. Offset and SessionID have no setters, so outside
 * the constructor they change only by parsing.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileCopyCommitResponse : FileManagerCommandResponse
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();
        ARRAY_RAWBYTE md5Hash = new ARRAY_RAWBYTE();
        INT_64 offset = new INT_64();
        public FileCopyCommitResponse(FileCopyCommitRequest req)
            : base(req)
        {
            this.classID = (byte)FileManagerClassID.FILE_COPY_COMMIT;

            // With a null request, which the processor passes when it rebuilds a reply from bytes,
            // all three fields come from parsing.
            if (req != null)
            {
                this.sessionID.Data = req.SessionID;
                this.offset.Data = req.Offset;
            }
        }

        public long Offset
        {
            get
            {
                return this.offset.Data;
            }
        }

        public byte[] MD5Hash
        {
            get
            {
                return this.md5Hash.Data;
            }
            set
            {
                this.md5Hash.Data = value;
            }
        }

        public string SessionID
        {
            get
            {
                return this.sessionID.Data;
            }
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            byte[] data = new byte[this.md5Hash.DataLength + this.sessionID.DataLength + this.offset.DataLength];

            System.Buffer.BlockCopy(this.sessionID.Convert(), 0, data, 0, this.sessionID.DataLength);
            System.Buffer.BlockCopy(this.offset.Convert(), 0, data, this.sessionID.DataLength, this.offset.DataLength);
            System.Buffer.BlockCopy(this.md5Hash.Convert(), 0, data, this.offset.DataLength + this.sessionID.DataLength, this.md5Hash.DataLength);

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            // startIndex is the offset just past the shared prefix, so every field offset here is
            // counted from the start of the whole buffer, not from the start of the body.
            this.sessionID.Parse(data, startIndex, 0);
            this.offset.Parse(data, startIndex + this.sessionID.DataLength, 0);
            this.md5Hash.Parse(data, startIndex + this.sessionID.DataLength + this.offset.DataLength, 0);
        }
    }
}
