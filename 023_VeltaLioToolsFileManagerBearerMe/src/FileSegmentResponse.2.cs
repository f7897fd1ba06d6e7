/*
 * Answers a FileSegmentRequest with the session ID, the offset and a segment of bytes, written
 * after whatever the base response class produces. The constructor copies the session ID and
 * offset from the request, so a reply built from a request already names the chunk it answers.
 * Only Segment has to be filled in. This response carries no compression code.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileSegmentResponse : FileManagerCommandResponse
    {
        private STRING_UNICODE sessionID;
        private INT_64 segmentOffset;
        private ARRAY_RAWBYTE segment;

        public FileSegmentResponse(FileSegmentRequest req)
            : base(req)
        {
            classID = (int)BearerMessages.FileManagerClassID.FILE_SEGMENT;

            sessionID = new STRING_UNICODE();
            segmentOffset = new INT_64();
            segment = new ARRAY_RAWBYTE();

            // A null request is passed on to the base constructor and leaves the session ID and
            // offset at their field defaults until they are set or parsed.
            if (req != null)
            {
                sessionID.Data = req.SessionID;
                segmentOffset.Data = req.Offset;
            }
            
        }

        public String SessionID
        {
            get { return this.sessionID.Data; }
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

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            byte[] data = new byte[sessionID.DataLength + segmentOffset.DataLength + segment.DataLength];

            int lastElementLength = 0;
            Buffer.BlockCopy(sessionID.Convert(), 0, data, 0, sessionID.DataLength);
            lastElementLength += sessionID.DataLength;

            Buffer.BlockCopy(segmentOffset.Convert(), 0, data, lastElementLength, segmentOffset.DataLength);
            lastElementLength += segmentOffset.DataLength;

            Buffer.BlockCopy(segment.Convert(), 0, data, lastElementLength, segment.DataLength);

            return data;
        }

        /// <summary>
        /// Reading starts at the caller's startIndex and takes the fields in the order
        /// __GetBearerResponseMsgBytes wrote them. Each field moves the index on by its parsed
        /// DataLength.
        /// </summary>
        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            int idxToStartParsing = startIndex;

            sessionID.Parse(data, idxToStartParsing, 0);
            idxToStartParsing += sessionID.DataLength;

            segmentOffset.Parse(data, idxToStartParsing, 0);
            idxToStartParsing += segmentOffset.DataLength;


            segment.Parse(data, idxToStartParsing, 0);
        }

    }
}
