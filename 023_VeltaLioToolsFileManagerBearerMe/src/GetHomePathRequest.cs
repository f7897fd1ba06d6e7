/*
 * Home path request with no body: the class ID alone identifies it, __GetBytes returns null, and
 * __Parse ignores its input.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    #region GetHomePathRequest
    public class GetHomePathRequest : FileManagerCommandRequest
    {
        public GetHomePathRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.GET_HOME_PATH;
        }
        protected override byte[] __GetBytes()
        {
            return null;
        }

        protected override void __Parse(byte[] data)
        {

        }
    }
    #endregion
}
