/*
 * Requests the ACL with an empty body: __GetBytes returns a zero-length array and __Parse reads
 * nothing.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class AclRequest : BearerRequestMessage
    {
        public AclRequest()
            : base()
        {
            classID = (byte)Common.BearerMessageId.AclRequest;
        }

        protected override byte[] __GetBytes()
        {
            return new byte[] { };
        }

        protected override void __Parse(byte[] data)
        {
        }
    }
}
