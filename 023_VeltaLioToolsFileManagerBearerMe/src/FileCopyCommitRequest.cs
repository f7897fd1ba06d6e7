/*
 * Commits a file copy session by sending its session ID, a 64-bit offset and a raw hash byte
 * array. On the wire the order is session ID, then offset, then hash. __Parse reads them in that
 * order, computing each offset from the DataLength of the fields already parsed.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileCopyCommitRequest : VeltaLio.Tools.Messages.BearerRequestMessage
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();
        ARRAY_RAWBYTE md5Hash = new ARRAY_RAWBYTE();
        INT_64 offset = new INT_64();

        public FileCopyCommitRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.FILE_COPY_COMMIT;
        }

        public byte[] MD5Hash
        {
            get
            {
                return this.md5Hash.Data;
            }
            set
            {
                this.md5Hash.Data = value;
            }
        }

        public long Offset
        {
            get
            {
                return this.offset.Data;
            }
            set
            {
                this.offset.Data = value;
            }
        }

        public string SessionID
        {
            get
            {
                return this.sessionID.Data;
            }
            set
            {
                this.sessionID.Data = value;
            }
        }

        protected override byte[] __GetBytes()
        {
            // The order of this sum does not matter. The BlockCopy offsets alone fix the layout,
            // and they write the hash last, after the session ID and offset.
            byte[] data = new byte[this.md5Hash.DataLength + this.sessionID.DataLength + this.offset.DataLength];

            System.Buffer.BlockCopy(this.sessionID.Convert(), 0, data, 0, this.sessionID.DataLength);
            System.Buffer.BlockCopy(this.offset.Convert(), 0, data, this.sessionID.DataLength, this.offset.DataLength);
            System.Buffer.BlockCopy(this.md5Hash.Convert(), 0, data, this.offset.DataLength + this.sessionID.DataLength, this.md5Hash.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.sessionID.Parse(data, 0, 0);
            this.offset.Parse(data, this.sessionID.DataLength, 0);
            // The hash is read last, starting right after the offset field; reordering these calls
            // would shift every later field.
            this.md5Hash.Parse(data, this.sessionID.DataLength + this.offset.DataLength, 0);
        }
    }
}
