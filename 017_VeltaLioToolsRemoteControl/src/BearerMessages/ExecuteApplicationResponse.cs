/*
 * Response to ExecuteApplicationRequest that carries a single byte, exposed as an
 * ExecuteAppResponse value. GetBearerResponseMsgBytes returns the field's own encoding as the
 * whole payload. ParseBearerResponseMsg rejects null and reads the byte from offset zero.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class ExecuteApplicationResponse : Messages.BearerResponseMessage
    {
        UINT_8 response;
        /// <summary>
        /// Constructor
        /// </summary>
        public ExecuteApplicationResponse(ExecuteApplicationRequest req)
            : base (req)
        {
			response = new UINT_8();
		}

        /// <summary>
        /// The application's response after execution
        /// </summary>
        public ExecuteAppResponse Response
        {
            // Enum.ToObject keeps unrecognized byte values as unnamed enum values instead of
            // throwing.
            get { return (ExecuteAppResponse) Enum.ToObject(typeof(ExecuteAppResponse), response.Data); }
            // The cast to byte keeps only the low eight bits of the enum value.
            set { response.Data = (byte) value; }
        }

        #region implementation

        protected override byte[] GetBearerResponseMsgBytes()
        {
            return response.Convert();
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // A null payload throws before the field is read.
            if (data == null)
                throw new ArgumentNullException("data");

            response.Parse(data, 0, 0);
        }

        #endregion
    }
}
