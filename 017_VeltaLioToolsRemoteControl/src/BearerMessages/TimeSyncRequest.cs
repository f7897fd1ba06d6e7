/*
 * Carries three millisecond timestamps for a clock exchange: originate, receive and transmit, each
 * a signed 64-bit count measured from DATETIME.EpochJan011970. TimeSyncData owns the fixed
 * three-field layout, and the request and response share it by delegating to its GetBytes and
 * ParseFromByteArray. A new request stamps the originate time from the UTC clock and zeroes the
 * other two. The response later copies the originate time and stamps its own receive time.
 */
using VeltaLio.Tools.Messages;
using System;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Holds the three timestamps in wire order and handles both writing and reading them, so the
    /// request and response bodies are identical in shape.
    /// </summary>
    public class TimeSyncData
    {
        private readonly INT_64 timestampOriginateMilliSeconds = new INT_64();
        private readonly INT_64 timestampReceiveMilliSeconds = new INT_64();
        private readonly INT_64 timestampTransmitMilliSeconds = new INT_64();
        public TimeSyncData()
        {
            this.timestampOriginateMilliSeconds.Data = 0;
            this.timestampReceiveMilliSeconds.Data = 0;
            this.timestampTransmitMilliSeconds.Data = 0;            
        }
        public Int64 TimestampOriginateMilliSeconds { get => this.timestampOriginateMilliSeconds.Data; set => this.timestampOriginateMilliSeconds.Data = value; }
        public Int64 TimestampReceiveMilliSeconds { get => this.timestampReceiveMilliSeconds.Data; set => this.timestampReceiveMilliSeconds.Data = value; }
        public Int64 TimestampTransmitMilliSeconds { get => this.timestampTransmitMilliSeconds.Data; set => this.timestampTransmitMilliSeconds.Data = value; }

        /// <summary>
        /// The total length is the sum of the three field lengths. GetBytes sizes its buffer from
        /// it, and ParseFromByteArray uses it as the minimum body size.
        /// </summary>
        public int GetDataLength()
        {
            return this.timestampOriginateMilliSeconds.DataLength +
                   this.timestampReceiveMilliSeconds.DataLength +
                   this.timestampTransmitMilliSeconds.DataLength;
        }

        public byte[] GetBytes()
        {
            // The order is originate, receive, transmit. Each field starts where the previous one
            // ended.
            byte[] data = new byte[this.GetDataLength()];
            Int32 index = 0;
            Buffer.BlockCopy(this.timestampOriginateMilliSeconds.Convert(), 0, data, index, this.timestampOriginateMilliSeconds.DataLength);
            index += this.timestampOriginateMilliSeconds.DataLength;
            Buffer.BlockCopy(this.timestampReceiveMilliSeconds.Convert(), 0, data, index, this.timestampReceiveMilliSeconds.DataLength);
            index += this.timestampReceiveMilliSeconds.DataLength;
            Buffer.BlockCopy(this.timestampTransmitMilliSeconds.Convert(), 0, data, index, this.timestampTransmitMilliSeconds.DataLength);
            return data;
        }

        public void ParseFromByteArray(byte[] data)
        {
            // A null body, or one shorter than all three fields, sets every timestamp to 0 and
            // returns. Partial bodies are never parsed field by field.
            if (data == null || data.Length < this.GetDataLength())
            {
                this.timestampOriginateMilliSeconds.Data = 0;
                this.timestampReceiveMilliSeconds.Data = 0;
                this.timestampTransmitMilliSeconds.Data = 0;
                return;
            }
            Int32 index = 0;
            this.timestampOriginateMilliSeconds.Parse(data, index);
            index += this.timestampOriginateMilliSeconds.DataLength;
            this.timestampReceiveMilliSeconds.Parse(data, index);
            index += this.timestampReceiveMilliSeconds.DataLength;
            this.timestampTransmitMilliSeconds.Parse(data, index);
        }
    }
    /// <summary>
    /// Starts a time-sync exchange. The body is a single TimeSyncData.
    /// </summary>
    public class TimeSyncRequest : BearerRequestMessage
    {
        private readonly TimeSyncData data = new TimeSyncData();
        public TimeSyncRequest()
            : base()
        {
            this.classID = 0x5A;
            // The originate time is taken when the request object is built, not when it is
            // serialized.
            this.data.TimestampOriginateMilliSeconds = TimeSyncRequest.GetUtcNowMillisecondsFromEpoch();
            this.data.TimestampReceiveMilliSeconds = 0;
            this.data.TimestampTransmitMilliSeconds = 0;
        }
        public static Int64 GetUtcNowMillisecondsFromEpoch()
        {
            // Subtracts the epoch from the current UTC time, and the cast drops any fractional
            // milliseconds. For example, 1.5 seconds plus 0.7 ms past the epoch gives 1500.
            return (Int64)DateTime.UtcNow.Subtract(DATETIME.EpochJan011970).TotalMilliseconds;
        }
        /// <summary>
        /// Returns the same TimeSyncData instance, so callers can adjust timestamps and see the
        /// changes in __GetBytes.
        /// </summary>
        public TimeSyncData Data { get => this.data; }
        protected override byte[] __GetBytes()
        {
            return this.data.GetBytes();
        }

        protected override void __Parse(byte[] data)
        {
            this.data.ParseFromByteArray(data);
        }
    }
}
