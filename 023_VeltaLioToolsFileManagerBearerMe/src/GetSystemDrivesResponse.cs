/*
 * Drive listing reply that adds nothing after the shared status and message: it returns null bytes
 * and parses nothing past startIndex.
 */
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetSystemDrivesResponse : FileManagerCommandResponse
    {
        public GetSystemDrivesResponse(GetSystemDrivesRequest request)
            :base(request)
        {
            this.classID = (byte)FileManagerClassID.GET_SYSTEM_DRIVE;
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
