/*
 * Renames an entry. The body is a type byte, the old Unicode name and the new Unicode name, in
 * that order. Offsets in both __GetBytes and __Parse are built from the DataLength of the fields
 * before them, so the two names are told apart only by where the first one ends.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class RenameRequest : FileManagerCommandRequest
    {
        UINT_8 type = new UINT_8();
        STRING_UNICODE oldName = new STRING_UNICODE();
        STRING_UNICODE newName = new STRING_UNICODE();

        public RenameRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.RENAME;
        }

        public FileTypeEnum FileType
        {
            get
            {
                return (FileTypeEnum)Enum.Parse(typeof(FileTypeEnum),
                    this.type.Data.ToString(), true);
            }
            set
            {
                this.type.Data = (System.Byte)value;
            }
        }

        public string OldName
        {
            get
            {
                return this.oldName.Data;
            }
            set
            {
                this.oldName.Data = value;
            }
        }

        public string NewName
        {
            get
            {
                return this.newName.Data;
            }
            set
            {
                this.newName.Data = value;
            }

        }

        protected override byte[] __GetBytes()
        {
            byte[] data = new byte[this.type.DataLength + this.oldName.DataLength + this.newName.DataLength];

            System.Buffer.BlockCopy(this.type.Convert(), 0, data, 0, this.type.DataLength);
            System.Buffer.BlockCopy(this.oldName.Convert(), 0, data, this.type.DataLength, this.oldName.DataLength);
            // The new name starts at the type length plus the old name length; for example, with
            // lengths 1 and 10 it begins at offset 11.
            System.Buffer.BlockCopy(this.newName.Convert(), 0, data, this.type.DataLength + this.oldName.DataLength, this.newName.DataLength);           

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }

            int index = 0;

            this.type.Parse(data, 0, 0);
            index += this.type.DataLength;
            // oldName must be parsed before index advances by its DataLength, because that length
            // is known only after parsing.
            this.oldName.Parse(data, index, 0);
            index += this.oldName.DataLength;
            this.newName.Parse(data, index, data.Length);
        }
    }
}
