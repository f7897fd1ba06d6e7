/*
 * Request class 29 whose payload is one ASCII string, named StatusRequest. __GetBytes returns the
 * string field's encoding directly, and __Parse reads the full payload back into it.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DeviceStatusRequest : BearerRequestMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceStatusRequest()
            : base()
        {
            classID = 29;
        }

        public string StatusRequest
        {
            get { return _statusRequest.Data; }
            set { _statusRequest.Data = value; }
        }

        #region implementation
        protected override byte[] __GetBytes()
        {
            return _statusRequest.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            // A null payload leaves the previous StatusRequest value in place instead of throwing.
            if (data != null)
                _statusRequest.Parse(data, 0, data.Length);
        }
        private STRING_ASCII _statusRequest = new STRING_ASCII();
        #endregion
    }
}
