/*
 * Answers a TimeSyncRequest with the same three-timestamp layout. The constructor copies the
 * originate time from the request (0 if the request is null), stamps the receive time with the
 * current UTC milliseconds and leaves transmit at 0.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class TimeSyncResponse : BearerResponseMessage
    {
        private readonly TimeSyncData data = new TimeSyncData();
        public TimeSyncResponse(TimeSyncRequest req)
            : base(req)
        {
            this.classID = 0x5A;
            this.data.TimestampOriginateMilliSeconds = req?.Data.TimestampOriginateMilliSeconds ?? 0;
            // The receive time is captured when the response is constructed. Any delay before
            // sending is not reflected unless TimestampTransmitMilliSeconds is set through Data.
            this.data.TimestampReceiveMilliSeconds = TimeSyncRequest.GetUtcNowMillisecondsFromEpoch();
            this.data.TimestampTransmitMilliSeconds = 0;
        }
        public TimeSyncData Data { get => this.data; }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            return this.data.GetBytes();
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            this.data.ParseFromByteArray(data);
        }
    }
}
