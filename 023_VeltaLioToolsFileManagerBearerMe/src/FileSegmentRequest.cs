/*
 * Requests a slice of a file with four fields: a type byte, a Unicode name, a 64-bit offset and a
 * 32-bit length, serialized in that order. __GetBytes and __Parse both walk a running index that
 * advances by each field's DataLength. The two methods must therefore list the fields in the same
 * sequence.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileSegmentRequest : VeltaLio.Tools.Messages.BearerRequestMessage
    {
        UINT_8 fileType = new UINT_8();
        STRING_UNICODE name = new STRING_UNICODE();
        INT_64 segmentOffset = new INT_64();
        INT_32 segmentLength = new INT_32();
        
        public FileSegmentRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.FILE_SEGMENT;
        }

        public FileTypeEnum FileType
        {
            get
            {
                return (FileTypeEnum)Enum.Parse(typeof(FileTypeEnum),
                    this.fileType.Data.ToString(), true);
            }

            set
            {
                this.fileType.Data = (System.Byte)value;
            }
        }
        public string Name
        {
            get
            {
                return this.name.Data;
            }
            set
            {
                this.name.Data = value;
            }
        }

        /// <summary>
        /// Length and Offset are signed values, held in 32-bit and 64-bit fields.
        /// </summary>
        public int Length
        {
            get
            {
                return this.segmentLength.Data;
            }
            set
            {
                this.segmentLength.Data = value;
            }
        }

        public long Offset
        {
            get
            {
                return this.segmentOffset.Data;
            }
            set
            {
                this.segmentOffset.Data = value;
            }
        }

        protected override byte[] __GetBytes()
        {
            int index = 0;

            // The size sum lists the name first, but the copies below fix the order as type, name,
            // offset, length. Example: with lengths 1, 20, 8 and 4, the fields sit at offsets 0,
            // 1, 21 and 29 of a 33-byte buffer.
            byte[] data = new byte[this.name.DataLength +
                this.fileType.DataLength +
                this.segmentOffset.DataLength +
                this.segmentLength.DataLength];

            System.Buffer.BlockCopy(this.fileType.Convert(), 0, data, index, this.fileType.DataLength);
            index += this.fileType.DataLength;
            System.Buffer.BlockCopy(this.name.Convert(), 0, data, index, this.name.DataLength);
            index += this.name.DataLength;
            System.Buffer.BlockCopy(this.segmentOffset.Convert(), 0, data, index, this.segmentOffset.DataLength);
            index += this.segmentOffset.DataLength;
            System.Buffer.BlockCopy(this.segmentLength.Convert(), 0, data, index, this.segmentLength.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            int index = 0;
            this.fileType.Parse(data, index, 0);
            index += this.fileType.DataLength;
            // The name's parsed DataLength decides where the offset begins, so the name must be
            // parsed before the numeric fields.
            this.name.Parse(data, index, 0);
            index += this.name.DataLength;
            this.segmentOffset.Parse(data, index, 0);
            index += this.segmentOffset.DataLength;
            this.segmentLength.Parse(data, index, 0);
        }
    }
}
