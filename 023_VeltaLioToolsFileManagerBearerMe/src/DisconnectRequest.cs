/*
 * A post message with no fields, identified only by its disconnect class ID. __GetBytes returns
 * null and __Parse ignores whatever it is given.
 */
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class DisconnectRequest : VeltaLio.Tools.Messages.BearerPostMessage
    {
        public DisconnectRequest()
        {
            this.classID = (byte)FileManagerClassID.DISCONNECT_REQUEST;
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
