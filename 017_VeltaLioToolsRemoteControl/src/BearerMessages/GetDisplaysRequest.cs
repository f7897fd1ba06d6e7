/*
 * Request class 74 for the list of displays. It has no payload, so __GetBytes returns null and
 * __Parse ignores its input.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class GetDisplaysRequest : BearerRequestMessage
    {
        #region implementation

        public GetDisplaysRequest()
        {
            classID = 74;
        }

        protected override byte[] __GetBytes()
        {
            return null;
        }

        protected override void __Parse(byte[] data)
        {
        }

        #endregion
    }
}
