/*
 * Answers a PutFileRequest with the session ID copied from the request, a 32-bit segment size and
 * a one-byte compression code, written in that order after the base response data. SessionID has
 * no setter, so its value can only come from the request or from parsing.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class PutFileResponse : FileManagerCommandResponse
    {
        private STRING_UNICODE sessionID;
        private INT_32 segmentSize;
        private UINT_8 compressionAlgorithm;

        public PutFileResponse(PutFileRequest req)
            : base(req)
        {
            classID = (int)FileManagerClassID.PUT_FILE;
            sessionID = new STRING_UNICODE();
            this.segmentSize = new INT_32();
            this.compressionAlgorithm = new UINT_8();

            if (req != null)
            {
                sessionID.Data = req.SessionID;
            }
        }

        public String SessionID
        {
            get { return this.sessionID.Data; }
        }

        /// <summary>
        /// Enum.ToObject accepts any byte, so an unknown code parses into an unnamed
        /// CompressionAlgorithm value instead of throwing.
        /// </summary>
        public CompressionAlgorithm CompressionAlgorithm
        {
            get
            {
                return (CompressionAlgorithm)CompressionAlgorithm.ToObject(typeof(CompressionAlgorithm), this.compressionAlgorithm.Data);
            }
            set
            {
                this.compressionAlgorithm.Data = (byte)value;
            }
        }

        public Int32 SegmentSize
        {
            get { return this.segmentSize.Data; }
            set { this.segmentSize.Data = value; }
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            byte[] data = new byte[sessionID.DataLength + segmentSize.DataLength + compressionAlgorithm.DataLength];

            Buffer.BlockCopy(sessionID.Convert(), 0, data, 0, sessionID.DataLength);
            // Each offset is the sum of the earlier fields' lengths: the segment size starts after
            // the session ID, and the compression byte after both.
            Buffer.BlockCopy(segmentSize.Convert(), 0, data, sessionID.DataLength, segmentSize.DataLength);
            Buffer.BlockCopy(compressionAlgorithm.Convert(), 0, data, sessionID.DataLength + segmentSize.DataLength, compressionAlgorithm.DataLength);

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            sessionID.Parse(data, startIndex, 0);
            // startIdx tracks the running offset from the caller's startIndex, mirroring the sums
            // used when writing.
            int startIdx = startIndex + sessionID.DataLength;

            segmentSize.Parse(data, startIdx, 0);
            startIdx = startIdx + segmentSize.DataLength;

            compressionAlgorithm.Parse(data, startIdx, 0);
        }
    }
}
