/*
 * Replies to a SwitchDisplayRequest with two bytes: an acceptance flag (1 for accepted, 0 for
 * refused) and a device byte. The constructor echoes the device from the request. Device has a
 * private setter, so only the constructor and parsing can change it.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class SwitchDisplayResponse : BearerResponseMessage
    {
        public SwitchDisplayResponse(SwitchDisplayRequest request)
            : base(request)
        {
            // Sets class id 0x1C, the same value SwitchDisplayRequest and SwitchDisplaySupport
            // use.
            this.classID = 0x1C;
            if (request != null)
            {
                this.Device = request.Device;
            }
        }
        public byte Device { get; private set; }

        public Boolean Accepted { get; set; }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            // Bytes: [0] is the acceptance flag and [1] is Device. Accepted true with device 3
            // gives { 0x01, 0x03 }.
            byte[] result = new byte[2];
            if (!this.Accepted)
            {
                result[0] = 0x00;
            }
            else
            {
                result[0] = 0x01;
            }
            result[1] = this.Device;
            return result;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // Null data counts as refused. Any non-zero first byte counts as accepted. An empty
            // non-null array also counts as refused.
            if (data == null || data.Length == 0 || data[0] == 0x00)
            {
                this.Accepted = false;
            }
            else
            {
                this.Accepted = true;
            }

            // A body shorter than two bytes resets Device to 0 instead of keeping the value echoed
            // from the request.
            if ((data != null) && (data.Length >= 2))
            {
                this.Device = data[1];
            }
            else
            {
                this.Device = 0x00;
            }
        }
    }
}
