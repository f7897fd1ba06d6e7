/*
 * Announces the supported devices as a variable-length byte array that makes up the whole body. It
 * uses class id 0x1C, as the switch-display request and response do.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class SwitchDisplaySupport : BearerPostMessage
    {
        private readonly ARRAY_BYTE supportedDevices;
        public SwitchDisplaySupport() : 
            base()
        {
            this.supportedDevices = new ARRAY_BYTE();
            this.classID = 0x1C;
        }

        public byte[] AvailableDevices { get => this.supportedDevices.Data; set => this.supportedDevices.Data = value; }

        protected override byte[] __GetBytes()
        {
            return this.supportedDevices.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            // A null body leaves the previous list untouched. Otherwise every byte of the body is
            // taken as a device entry.
            if (data != null)
            {
                this.supportedDevices.Parse(data, 0, data.Length);
            }
        }
    }
}
