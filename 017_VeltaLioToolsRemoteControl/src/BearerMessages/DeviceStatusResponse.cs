/*
 * Response to DeviceStatusRequest that carries one ASCII status string and covers the whole
 * payload. Both sides of the exchange use class ID 29.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DeviceStatusResponse : BearerResponseMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceStatusResponse(DeviceStatusRequest req)
            : base(req)
        {
            // The constructor also sets classID 29 explicitly after the base constructor has run
            // with the request.
            classID = 29;
        }

        public string Status
        {
            get { return _status.Data; }
            set { _status.Data = value; }
        }

        #region implementation
        protected override byte[] GetBearerResponseMsgBytes()
        {
            return _status.Convert();
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // A null payload is skipped silently, so Status keeps whatever value it had before.
            if (data != null)
                _status.Parse(data, 0, data.Length);
        }
        private STRING_ASCII _status = new STRING_ASCII();
        #endregion
    }
}
