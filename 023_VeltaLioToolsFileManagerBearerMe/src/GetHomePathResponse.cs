/*
 * Home path reply with an empty body. The null from __GetBearerResponseMsgBytes leaves only the
 * shared status byte and message on the wire.
 */
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetHomePathResponse : FileManagerCommandResponse
    {
        public GetHomePathResponse(GetHomePathRequest request)
            : base(request)
        {
            this.classID = (byte)FileManagerClassID.GET_HOME_PATH;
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
