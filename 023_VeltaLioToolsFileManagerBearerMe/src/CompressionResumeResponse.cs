/*
 * Replies to a compression resume request with the echoed session ID and a 64-bit offset, placed
 * after the shared status and message prefix of FileManagerCommandResponse. The constructor copies
 * the session ID from the request when one is given, and the caller sets Offset before the
 * response is serialized.
 */
using System;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class CompressionResumeResponse : FileManagerCommandResponse
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();
        INT_64 offset = new INT_64();

        public CompressionResumeResponse(CompressionResumeRequest req)
            : base(req)
        {
            this.classID = (byte)FileManagerClassID.COMPRESSION_RESUME;

            // The message processor builds this with a null request, so the ID then comes only
            // from __ParseBearerResponseMsg.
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
                return this.offset.Data;
            }
            set
            {
                this.offset.Data = value;
            }
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            byte[] data = new byte[this.sessionID.DataLength + this.offset.DataLength];

            System.Buffer.BlockCopy(this.sessionID.Convert(), 0, data, 0,
                this.sessionID.DataLength);

            System.Buffer.BlockCopy(
                this.offset.Convert(), 
                0,
                data,
                this.sessionID.DataLength,
                this.offset.DataLength);

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.sessionID.Parse(data, startIndex, 0);
            // The offset's position depends on the session ID's DataLength after it has been
            // parsed, so the session ID must be read first.
            this.offset.Parse(data, startIndex + this.sessionID.DataLength, 0);
        }
    }
}
