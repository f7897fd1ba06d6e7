/*
 * Reply to a delete request with no body of its own. The null from __GetBearerResponseMsgBytes
 * leaves only the shared status and message on the wire.
 */
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class DeleteResponse : FileManagerCommandResponse
    {
        public DeleteResponse(DeleteRequest request)
            :base(request)
        {
            this.classID = (byte)FileManagerClassID.DELETE;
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
