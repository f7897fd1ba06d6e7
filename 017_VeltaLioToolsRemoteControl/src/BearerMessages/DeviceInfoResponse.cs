/*
 * Response to DeviceInfoRequest whose whole payload is a single ASCII string held in the public
 * aDeviceInfo field. Send and parse both cover the entire buffer, so there are no other fields.
 */
using System;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DeviceInfoResponse : BearerResponseMessage
    {
        public STRING_ASCII aDeviceInfo = new STRING_ASCII ( );
	
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceInfoResponse(DeviceInfoRequest req)
            : base(req)
        {
        }

        #region implementation

        protected override byte[] GetBearerResponseMsgBytes()
        {
            // The string is copied into a freshly sized array rather than returning the buffer
            // from Convert.
            byte[] ret = new byte[aDeviceInfo.DataLength];
            aDeviceInfo.Convert().CopyTo (ret, 0);
            return ret;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // The full payload length is passed as the string length, so any trailing bytes become
            // part of the string.
            aDeviceInfo.Parse (data, 0, data.Length);
        }
        #endregion
    }
}
