/*
 * Builds the bearer request that asks for an ACL override; it has no body, so __GetBytes yields
 * null and __Parse ignores its input.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class AclOverrideRequest : BearerRequestMessage
    {
        public AclOverrideRequest()
            : base()
        {
            classID = (byte)Common.BearerMessageId.RequestAclOverride;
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
