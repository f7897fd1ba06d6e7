/*
 * Carries one chunk of a file transfer: the transfer session ID, the byte offset where the chunk
 * belongs, the raw chunk bytes and a one-byte compression algorithm code. __GetBytes lays the four
 * fields end to end in that order. __Parse reads them back in the same order, moving forward each
 * time by the length the field reports. Any change to the field order or set must therefore be
 * made in both methods together.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileSegmentRequest : BearerRequestMessage
    {
        private STRING_UNICODE sessionID;
        private INT_64 segmentOffset;
        private ARRAY_RAWBYTE segment;
        private UINT_8 compressionAlgorithm;

        public FileSegmentRequest()
        {
            // FILE_SEGMENT is also the class ID FileSegmentResponse sets, so a request and its
            // reply share one ID.
            classID = (int)FileManagerClassID.FILE_SEGMENT;

            sessionID = new STRING_UNICODE();
            segmentOffset = new INT_64();
            segment = new ARRAY_RAWBYTE();
            compressionAlgorithm = new UINT_8();

        }
        public String SessionID
        {
            get { return this.sessionID.Data; }
            set { this.sessionID.Data = value; }
        }

        public long Offset
        {
            get { return this.segmentOffset.Data; }
            set { this.segmentOffset.Data = value; }
        }

        public byte[] Segment
        {
            get { return this.segment.Data; }
            set { this.segment.Data = value; }
        }

        /// <summary>
        /// The stored byte is turned into the enum with Enum.ToObject, which accepts any byte. A
        /// code with no named member comes back as an unnamed enum value rather than an error.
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
        protected override byte[] __GetBytes()
        {
            // The buffer is exactly the sum of the four field lengths, and each copy below uses
            // the same lengths at a running offset. A mismatch would leave the buffer over- or
            // under-filled.
            byte[] data = new byte[sessionID.DataLength + segmentOffset.DataLength + segment.DataLength + compressionAlgorithm.DataLength];

            int lastElementLength = 0;
            Buffer.BlockCopy(sessionID.Convert(), 0, data, 0, sessionID.DataLength);
            lastElementLength += sessionID.DataLength;

            Buffer.BlockCopy(segmentOffset.Convert(), 0, data, lastElementLength, segmentOffset.DataLength);
            lastElementLength += segmentOffset.DataLength;

            Buffer.BlockCopy(segment.Convert(), 0, data, lastElementLength, segment.DataLength);
            lastElementLength += segment.DataLength;

            Buffer.BlockCopy(compressionAlgorithm.Convert(), 0, data, lastElementLength, compressionAlgorithm.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            int startIndex = 0;
            sessionID.Parse(data, startIndex, 0);
            startIndex += sessionID.DataLength;

            segmentOffset.Parse(data, startIndex, 0);
            startIndex += segmentOffset.DataLength;

            segment.Parse(data, startIndex, 0);
            startIndex += segment.DataLength;

            compressionAlgorithm.Parse(data, startIndex, 0);
        }
    }
}
