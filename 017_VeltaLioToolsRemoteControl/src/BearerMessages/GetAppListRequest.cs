/*
 * Request class 63 for an application list. It carries a criteria byte and a signed 32-bit count.
 * Criteria is a plain auto-property, while Count wraps the INT_32 wire field.
 */
using System;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class GetAppListRequest : Messages.BearerRequestMessage
    {
        public GetAppListRequest()
        {
			classID = 63;
            count = new INT_32();
		}

        public int Count
        {
            get { return count.Data; }
            set { count.Data = value; }
        }

        public AppCriteria Criteria { get; set; }

        #region implementation

        protected override byte[] __GetBytes()
        {
            // The layout is the criteria at byte 0, then the count starting at byte 1. Parse uses
            // the same offsets.
            var ret = new byte[count.DataLength + 1];
            // Criteria is cast to byte, so enum values above 255 would be truncated.
            ret[0] = (byte)Criteria;
            Buffer.BlockCopy(count.Convert(), 0, ret, 1, count.DataLength);
            return ret;
        }

        protected override void __Parse(byte[] data)
        {
            // Indexing data[0] throws on an empty or null payload before the count is read.
            Criteria = (AppCriteria) data[0];
            count.Parse(data, 1);
        }

        #endregion

        readonly INT_32 count;
    }
}
