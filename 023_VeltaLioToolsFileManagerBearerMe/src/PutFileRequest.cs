/*
 * Uploads a file in one message: a type byte, a Unicode name and then the raw file bytes. The file
 * bytes run to the end of the body and have no length field of their own. __GetBytes and __Parse
 * walk the same running index, so the fixed fields must stay ahead of the data.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class PutFileRequest : VeltaLio.Tools.Messages.BearerRequestMessage
    {
        UINT_8 fileType = new UINT_8();
        STRING_UNICODE name = new STRING_UNICODE();
        ARRAY_RAWBYTE fileData = new ARRAY_RAWBYTE();

        public PutFileRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.PUT_FILE;
        }

        public byte[] Data
        {
            get
            {
                return this.fileData.Data;
            }
            set
            {
                this.fileData.Data = value;
            }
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

        protected override byte[] __GetBytes()
        {
            int index = 0;
            int sLen = 0;
            // Null file data counts as zero bytes, so the message can still be built with only the
            // type and name.
            byte[] fileData = this.fileData.Data;
            if (fileData != null)
            {
                sLen = fileData.Length;
            }
            else
            {
                sLen = 0;
            }
            // Example: a type length of 1, a name length of 12 and 100 data bytes give a 113-byte
            // buffer, with the data starting at offset 13.
            byte[] data = new byte[this.fileType.DataLength + this.name.DataLength + sLen];

            System.Buffer.BlockCopy(this.fileType.Convert(), 0, data, index, this.fileType.DataLength);
            index += this.fileType.DataLength;
            System.Buffer.BlockCopy(this.name.Convert(), 0, data, index, this.name.DataLength);
            index += this.name.DataLength;
            if (fileData != null)
            {
                System.Buffer.BlockCopy(this.fileData.Convert(), 0, data, index, sLen);
            }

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
            this.name.Parse(data, index, 0);
            index += this.name.DataLength;
            // The data field takes whatever remains after the name, so any field added after it
            // would be absorbed into the file data.
            this.fileData.Parse(data, index, data.Length);
        }
    }
}
