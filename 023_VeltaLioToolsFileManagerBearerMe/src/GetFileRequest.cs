/*
 * Asks for a file by type and name: the body is the type byte followed by the Unicode name.
 * __Parse reads the type at offset 0 and the name right after it, using the type's parsed
 * DataLength.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetFileRequest : VeltaLio.Tools.Messages.BearerRequestMessage
    {
        UINT_8 fileType = new UINT_8();
        STRING_UNICODE name = new STRING_UNICODE();

        public GetFileRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.GET_FILE;
        }

        public FileTypeEnum FileType
        {
            get
            {
                // The byte goes through its decimal text into Enum.Parse, which accepts numbers
                // with no named member, so unknown type bytes do not throw here.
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
            byte[] data = new byte[this.name.DataLength + this.fileType.DataLength];

            System.Buffer.BlockCopy(this.fileType.Convert(), 0, data, 0, this.fileType.DataLength);
            System.Buffer.BlockCopy(this.name.Convert(), 0, data, this.fileType.DataLength, this.name.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.fileType.Parse(data, 0, 0);
            this.name.Parse(data, this.fileType.DataLength, data.Length);
        }
    }
}
