/*
 * Response to DisplaySettingsRequest carrying a single byte, exposed as a ResponseCode through the
 * Status property.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DisplaySettingsResponse : BearerResponseMessage
    {
        readonly UINT_8 response;

        public DisplaySettingsResponse(DisplaySettingsRequest req)
            : base(req)
        {
            response = new UINT_8();
        }

        /// <summary>
        /// The action when the request is received
        /// </summary>
        public ResponseCode Status
        {
            // This is a direct cast with no enum validation, so any byte value maps to a
            // ResponseCode, named or not.
            get { return (ResponseCode) response.Data; }
            // Status is narrowed to one byte for the wire.
            set { response.Data = (byte)value; }
        }

        #region implementation

        protected override byte[] GetBearerResponseMsgBytes()
        {
            byte[] ret = new byte[response.DataLength];
            response.Convert().CopyTo (ret, 0);
            return ret;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // The code is read from offset 0, which is the only field in the payload.
            response.Parse(data, 0);
        }
        #endregion
    }
}
