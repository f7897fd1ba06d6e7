/*
 * Reply to a rename request with no body of its own. Returning null from
 * __GetBearerResponseMsgBytes leaves only the shared status and message to be sent.
 */
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    #region RenameResponse
    public class RenameResponse : FileManagerCommandResponse
    {
        public RenameResponse(RenameRequest request)
            : base(request)
        {
            this.classID = (byte)FileManagerClassID.RENAME;
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            return null;
        }
        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {

        }
    }
    #endregion

}
