/*
 * Posts a capability description as a bearer post whose whole payload is one Unicode string field,
 * exposed so callers can replace the field object itself.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class ApplyCapabilityPost : BearerPostMessage
    {
        public STRING_UNICODE Capabilities
        {
            get { return capabilities; }
            set { capabilities = value; }
        }

        STRING_UNICODE capabilities = new STRING_UNICODE();

        public ApplyCapabilityPost()
            : base()
        {
            classID = (byte)Common.BearerMessageId.ApplyCapability;
        }

        protected override byte[] __GetBytes()
        {
            byte[] cap = new byte[capabilities.DataLength];
            capabilities.Convert().CopyTo(cap, 0);
            return cap;
        }

        protected override void __Parse(byte[] data)
        {
            // The length handed to Parse is the field's size before parsing, not the payload size.
            capabilities.Parse(data, 0, capabilities.DataLength);
        }
    }
}
