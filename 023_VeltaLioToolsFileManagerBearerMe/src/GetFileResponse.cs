/*
 * Reply to a get file request with no body of its own. __GetBearerResponseMsgBytes returns null,
 * so only the shared status and message are sent.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetFileResponse : FileManagerCommandResponse
    {
        public GetFileResponse(GetFileRequest req)
            : base(req)
        {
            this.classID = (byte)FileManagerClassID.GET_FILE;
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
