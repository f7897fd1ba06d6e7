/*
 * Post message class 23 with no payload. __GetBytes returns null rather than an empty array, and
 * __Parse ignores its input.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DisconnectRequest : BearerPostMessage
    {
        public DisconnectRequest()
        {
            classID = 23;
        }

        #region implementation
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
