/*
 * Asks for a capability string to be applied, sent as one Unicode string field; it shares the
 * ApplyCapability class ID with ApplyCapabilityPost but is sent as a request.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class ApplyCapabilityRequest : BearerRequestMessage
    {
        public string Capabilities
        {
            get { return capabilities.Data; }
            set { capabilities.Data = value; }
        }

        STRING_UNICODE capabilities;

        public ApplyCapabilityRequest()
        {
            classID = (byte)Common.BearerMessageId.ApplyCapability;
            // Created here so Capabilities can be set straight after construction.
            this.capabilities = new STRING_UNICODE();
        }

        protected override byte[] __GetBytes()
        {
            return this.capabilities.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            this.capabilities.Parse(data, 0, this.capabilities.DataLength);
        }
    }
}
