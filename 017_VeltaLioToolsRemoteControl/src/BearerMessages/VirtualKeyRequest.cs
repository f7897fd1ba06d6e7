/*
 * Requests key input with a body from VirtualKeyMessage, one byte per key. AddKey appends a key,
 * and GetKeys returns the current serialized list.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class VirtualKeyRequest : BearerRequestMessage
    {
        private readonly VirtualKeyMessage message = new VirtualKeyMessage();

        public VirtualKeyRequest()
        {
            // Shares class id 0x0E with VirtualKeyPost. VirtualKeyResponse is constructed from
            // this type.
            this.classID = 0x0E;
        }

        public void AddKey(byte key)
        {
            this.message.AddKey(key);
        }

        public byte[] GetKeys()
        {
            return this.__GetBytes();
        }

        protected override byte[] __GetBytes()
        {
            return this.message.__GetBytes();
        }

        protected override void __Parse(byte[] data)
        {
            // Parsed keys are appended after any keys already added.
            this.message.__Parse(data);
        }
    }
}
