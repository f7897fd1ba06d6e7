/*
 * Acknowledges a file copy abort by echoing the session ID after the shared status and message.
 * The constructor copies the ID from the request when one is given. When the processor rebuilds
 * the reply with a null request, the ID is filled only by __ParseBearerResponseMsg, starting at
 * startIndex.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileCopyAbortResponse : FileManagerCommandResponse
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();
        public FileCopyAbortResponse(FileCopyAbortRequest req)
            : base(req)
        {
            this.classID = (byte)FileManagerClassID.FILE_COPY_ABORT;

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

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            return this.sessionID.Convert();
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.sessionID.Parse(data, startIndex, 0);
        }
    }
}
