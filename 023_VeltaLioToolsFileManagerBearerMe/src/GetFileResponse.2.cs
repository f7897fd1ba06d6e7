/*
 * Answers a GetFileRequest with the parameters of the transfer: the session ID echoed from the
 * request, the total file size, the segment size and a one-byte compression code. The fields are
 * written back to back. The parse computes each offset as startIndex plus the lengths of all
 * earlier fields. Adding or reordering a field therefore means updating both the copy offsets in
 * __GetBearerResponseMsgBytes and the sums in __ParseBearerResponseMsg.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetFileResponse : FileManagerCommandResponse
    {
        private STRING_UNICODE sessionID;
        private INT_64 fileSize;
        private INT_32 segmentSize;
        private UINT_8 compressionAlgorithm;


        public GetFileResponse(GetFileRequest req)
            : base(req)
        {
            classID = (int)FileManagerClassID.GET_FILE;

            sessionID = new STRING_UNICODE();
            this.fileSize = new INT_64();
            this.segmentSize = new INT_32();
            this.compressionAlgorithm = new UINT_8();

            // Only the session ID is taken from the request. File size, segment size and
            // compression code must be set by the caller before serialising.
            if (req != null)
            {
                sessionID.Data = req.SessionID;
            }
        }

        public Int64 FileSize
        {
            get { return this.fileSize.Data; }
            set { this.fileSize.Data = value; }
        }

        public Int32 SegmentSize
        {
            get { return this.segmentSize.Data; }
            set { this.segmentSize.Data = value; }
        }

        public String SessionID
        {
            get { return this.sessionID.Data; }
        }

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

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            byte[] data = new byte[sessionID.DataLength + fileSize.DataLength + segmentSize.DataLength + compressionAlgorithm.DataLength];

            Buffer.BlockCopy(sessionID.Convert(), 0, data, 0, sessionID.DataLength);
            Buffer.BlockCopy(fileSize.Convert(), 0, data, sessionID.DataLength, fileSize.DataLength);
            Buffer.BlockCopy(segmentSize.Convert(), 0, data, sessionID.DataLength + fileSize.DataLength, segmentSize.DataLength);
            // Offset example: if the session ID field takes 20 bytes and the two integer fields
            // take 8 and 4, the compression byte lands at offset 32.
            Buffer.BlockCopy(compressionAlgorithm.Convert(), 0, data, sessionID.DataLength + fileSize.DataLength + segmentSize.DataLength, compressionAlgorithm.DataLength);

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            sessionID.Parse(data, startIndex, 0);
            fileSize.Parse(data, startIndex + sessionID.DataLength, 0);
            segmentSize.Parse(data, startIndex + sessionID.DataLength + fileSize.DataLength, 0);
            compressionAlgorithm.Parse(data, startIndex + sessionID.DataLength + fileSize.DataLength + segmentSize.DataLength, 0);
        }
    }
}
