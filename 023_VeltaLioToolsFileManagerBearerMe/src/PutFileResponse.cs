/*
 * Reply to a put file request with no body of its own. The null from __GetBearerResponseMsgBytes
 * leaves only the shared status and message.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class PutFileResponse : FileManagerCommandResponse
    {
        public PutFileResponse(PutFileRequest req)
            :base(req)
        {
            this.classID = (byte)FileManagerClassID.PUT_FILE;
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            return null;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {

        }
    }
}
