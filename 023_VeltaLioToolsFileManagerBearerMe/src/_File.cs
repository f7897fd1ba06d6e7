/*
 * Describes one directory entry for list replies as a self-sized record. It holds a record length,
 * a type byte, the name, the size, creation and modification times, the owner and a permission
 * string. The fields sit in paramList in wire order, and serialising, parsing and sizing all run
 * through MessageUtil over that list. The leading record length is what DataLength returns.
 */
using System;
using System.Collections.Generic;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class _File : ApData
    {
        INT_32 recordLength = new INT_32();
        UINT_8 type = new UINT_8();
        STRING_UNICODE name = new STRING_UNICODE();
        INT_64 size = new INT_64();
        DATETIME createTime = new DATETIME();
        DATETIME lastModifiedTime = new DATETIME();
        STRING_UNICODE owner = new STRING_UNICODE();
        STRING_UNICODE permission = new STRING_UNICODE();

        private List<ApData> paramList = new List<ApData>();

        public _File()
        {
            paramList.Add(recordLength);
            paramList.Add(type);
            paramList.Add(name);
            paramList.Add(size);
            paramList.Add(createTime);
            paramList.Add(lastModifiedTime);
            paramList.Add(owner);
            paramList.Add(permission);

            // The initial length counts every field, including the length field itself, with the
            // strings at their initial values.
            this.recordLength.Data = MessageUtil.GetSize(paramList);
        }
        /// <summary>
        /// The type byte maps to FileTypeEnum, so 1 is File and 2 is Folder. Enum.ToObject returns
        /// any other byte as an unnamed value rather than an error.
        /// </summary>
        public FileTypeEnum FileType
        {
            get
            {
                return (FileTypeEnum)FileTypeEnum.ToObject(typeof(FileTypeEnum), this.type.Data);
            }
            set
            {

                this.type.Data = (byte)value;
            }
        }

        public String Name
        {
            get { return this.name.Data; }
            set 
            {
                this.name.Data = value;
                // Only Name, Owner and Permission refresh the record length, because only their
                // setters call OnStringValueChanged. The Size and time setters leave it unchanged.
                OnStringValueChanged();
            }
        }

        public Int64 Size
        {
            get { return this.size.Data; }
            set { this.size.Data = value; }
        }

        public DateTime CreateTime
        {
            get { return this.createTime.Data; }
            set { this.createTime.Data = value; }
        }

        public DateTime LastModifiedTime
        {
            get { return this.lastModifiedTime.Data; }
            set { this.lastModifiedTime.Data = value; }
        }

        public String Owner
        {
            get { return this.owner.Data; }
            set { this.owner.Data = value; OnStringValueChanged(); }
        }

        public String Permission
        {
            get { return this.permission.Data; }
            set { this.permission.Data = value; OnStringValueChanged(); }
        }

        private void OnStringValueChanged()
        {
            this.recordLength.Data = MessageUtil.GetSize(paramList);
        }

        #region ApData Members
        public override byte[] Convert()
        {
            return MessageUtil.Serialize(paramList);
        }

        public override int DataLength
        {
            get { return this.recordLength.Data; }
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // The length argument is not used. Each field is read in paramList order from
            // startIndex, so recordLength, and with it DataLength, take the value stored in the
            // data.
            MessageUtil.ParseIntoParametersList(paramList, data, startIndex);
        }

        public override ApDataType Type
        {
            get { return ApDataType.AP_STRING_UTF8; }
        }
        #endregion Members
    }
}
