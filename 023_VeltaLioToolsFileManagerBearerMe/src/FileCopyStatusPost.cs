/*
 * A post message reporting the progress of a file copy: a session ID, a status byte, a message
 * string and a 64-bit offset, written and read in that fixed order. Both __GetBytes and __Parse
 * advance a running index by each field's DataLength. A new field must therefore be inserted at
 * the same position in both methods.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileCopyStatusPost : VeltaLio.Tools.Messages.BearerPostMessage
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();
        STRING_UNICODE message = new STRING_UNICODE();
        UINT_8 status = new UINT_8();
        INT_64 offset = new INT_64();

        public FileCopyStatusPost()
            : base()
        {
            this.classID = (byte)FileManagerClassID.FILE_COPY_STATUS;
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

        public FileOperationStatus Status
        {
            get
            {
                // Enum.ToObject accepts any byte, so a status with no named member comes back as
                // an unnamed FileOperationStatus value instead of failing.
                return (FileOperationStatus)Enum.ToObject(typeof(FileOperationStatus), this.status.Data);
            }
            set
            {
                this.status.Data = (System.Byte)value;
            }
        }

        public string Message
        {
            get
            {
                return this.message.Data;
            }
            set
            {
                this.message.Data = value;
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
        protected override byte[] __GetBytes()
        {
            int index = 0;
            // Example: with field lengths 10, 1, 6 and 8, the fields land at offsets 0, 10, 11 and
            // 17 of a 25-byte buffer.
            byte[] data = new byte[this.sessionID.DataLength +
                this.status.DataLength +
                this.message.DataLength +
                this.offset.DataLength];

            System.Buffer.BlockCopy(this.sessionID.Convert(), 0, data, index, this.sessionID.DataLength);
            index += this.sessionID.DataLength;
            System.Buffer.BlockCopy(this.status.Convert(), 0, data, index, this.status.DataLength);
            index += this.status.DataLength;
            System.Buffer.BlockCopy(this.message.Convert(), 0, data, index, this.message.DataLength);
            index += this.message.DataLength;
            System.Buffer.BlockCopy(this.offset.Convert(), 0, data, index, this.offset.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            int index = 0;
            this.sessionID.Parse(data, index, 0);
            index += this.sessionID.DataLength;
            this.status.Parse(data, index, 0);
            index += this.status.DataLength;
            // The message offset depends on the status field being parsed first, and the offset
            // field's position depends on the message.
            this.message.Parse(data, index, 0);
            index += this.message.DataLength;
            this.offset.Parse(data, index, 0);
        }
    }
}
