/*
 * Reply to an optimize-streaming request whose whole body is a single unsigned byte, exposed as a
 * ResponseCode status.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class OptimizeStreamingResponse : BearerResponseMessage
    {
        private readonly UINT_8 response;
        public OptimizeStreamingResponse(OptimizeStreamingRequest req) : base(req)
        {
            response = new UINT_8();

        }

        public ResponseCode Status
        {
            // Reading casts the stored byte directly to ResponseCode. Setting casts the value to
            // byte, so only its low byte is stored.
            get { return (ResponseCode) response.Data; }
            set { response.Data = (byte) value; }
        }
        protected override byte[] GetBearerResponseMsgBytes()
        {
            byte[] rVal = new byte[response.DataLength];
            response.Convert().CopyTo(rVal ,0);
            return rVal;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            response.Parse(data, 0);
        }
    }
}
