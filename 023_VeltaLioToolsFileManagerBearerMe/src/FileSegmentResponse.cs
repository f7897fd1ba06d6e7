/*
 * Returns a file segment after the shared status and message: first the raw segment bytes, then a
 * 32-bit length field holding their count. The segment has no length prefix, so the parser
 * recovers it as everything between startIndex and the trailing length field.
 */
using System;

using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileSegmentResponse : FileManagerCommandResponse
    {
        public ARRAY_RAWBYTE segment = new ARRAY_RAWBYTE();
        INT_32 length = new INT_32();

        public FileSegmentResponse(FileSegmentRequest req)
            : base(req)
        {
            this.classID = (byte)FileManagerClassID.FILE_SEGMENT;
        }

        public int Length
        {
            get
            {
                return this.length.Data;
            }
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            byte[] segData = this.segment.Data;
            byte[] data = new byte[this.segment.DataLength + this.length.DataLength];
            int segLength;

            if (segData != null)
            {
                segLength = segData.Length;
                System.Buffer.BlockCopy(segData, 0, data, 0, segLength);
            }
            else
            {
                segLength = 0;
            }

            // Callers do not set Length. It is recomputed here from the segment actually held, so
            // a null segment is sent with a length of 0.
            this.length.Data = segLength;
            System.Buffer.BlockCopy(this.length.Convert(), 0, data, segLength, this.length.DataLength);

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            // Everything from startIndex up to the trailing length field is treated as segment
            // data.
            int sLen = data.Length - startIndex - this.length.DataLength;
            // Example: a 30-byte buffer with startIndex 10 and a 4-byte length field leaves 16
            // segment bytes. If the buffer is too short to hold the trailing field, sLen is
            // negative and the array allocation throws.
            byte[] clientData = new byte[sLen];
            System.Buffer.BlockCopy(data, startIndex, clientData, 0, sLen);

            this.segment.Parse(clientData, 0, clientData.Length);

            this.length.Parse(data, startIndex + sLen, data.Length);
        }
    }
}
