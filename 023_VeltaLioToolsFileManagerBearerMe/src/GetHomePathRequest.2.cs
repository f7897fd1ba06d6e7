/*
 * Requests the home path. The request has no body, so serialising returns null and parsing ignores
 * its input, including null.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetHomePathRequest : BearerRequestMessage
    {
        public GetHomePathRequest()
        {
            classID = (int)FileManagerClassID.GET_HOME_PATH;
        }

        protected override byte[] __GetBytes()
        {
            return null;
        }

        protected override void __Parse(byte[] data)
        {
           
        }
    }
}
