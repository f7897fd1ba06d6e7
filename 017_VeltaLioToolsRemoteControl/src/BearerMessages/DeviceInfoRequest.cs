/*
 * Request class 16 with no body. __GetBytes returns a zero-length array, and __Parse ignores
 * whatever it is given.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DeviceInfoRequest : Messages.BearerRequestMessage
    {
        public DeviceInfoRequest()
        {
            classID = 16;
        }

        protected override byte[] __GetBytes()
        {
            return new byte[] {};
        }

        protected override void __Parse(byte[] data)
        {
        }
    }
}
