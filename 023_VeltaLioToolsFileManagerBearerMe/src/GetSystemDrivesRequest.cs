/*
 * Drive listing request with no body. The class ID is its only content, __GetBytes returns null,
 * and __Parse ignores whatever it receives.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    #region GetSystemDrivesRequest
    public class GetSystemDrivesRequest : FileManagerCommandRequest
    {
        public GetSystemDrivesRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.GET_SYSTEM_DRIVE;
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
