/*
 * Describes one drive as a self-sized record: a 32-bit record length, the drive name, the total
 * and used sizes, and the file system name. All five fields sit in paramList in wire order, and
 * serialising, parsing and sizing all go through MessageUtil over that list. The record length
 * comes first and also serves as DataLength, so a list parser moves past each drive by the length
 * it read.
 */
using System;
using System.Collections.Generic;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class SystemDrive : ApData
    {
        private INT_32 recordLength;
        private STRING_UNICODE driveName;
        private INT_64 totalSize;
        private INT_64 usedSize;
        private STRING_UNICODE fileSystem;
        private List<ApData> paramList;

        public SystemDrive()
        {
            recordLength = new INT_32();
            driveName = new STRING_UNICODE();
            totalSize = new INT_64();
            usedSize = new INT_64();
            fileSystem = new STRING_UNICODE();

            paramList = new List<ApData>();
            paramList.Add(recordLength);
            paramList.Add(driveName);
            paramList.Add(totalSize);
            paramList.Add(usedSize);
            paramList.Add(fileSystem);

            // The size is computed over a list that includes the length field itself, so the
            // stored length covers the whole record.
            this.recordLength.Data = MessageUtil.GetSize(paramList);
        }

        public String DriveName
        {
            get
            {
                return this.driveName.Data;
            }
            set
            {
                this.driveName.Data = value;
                // Changing a string changes the record size, so the length is recomputed here. The
                // numeric setters do not recompute it.
                OnStringValueChanged();
            }
        }


        public Int64 TotalSize
        {
            get
            {
                return this.totalSize.Data;
            }
            set
            {
                this.totalSize.Data = value;
            }
        }

        public Int64 UsedSize
        {
            get
            {
                return this.usedSize.Data;
            }
            set
            {
                this.usedSize.Data = value;
            }
        }


        public Int64 FreeSize
        {
            get
            {
                // The value is computed on each read, neither stored nor sent. With TotalSize 500
                // and UsedSize 200 it returns 300.
                return this.totalSize.Data - this.usedSize.Data;
            }
        }


        public String FileSystem
        {
            get
            {
                return this.fileSystem.Data;
            }
            set
            {
                this.fileSystem.Data = value;
                OnStringValueChanged();
            }
        }

        private void OnStringValueChanged()
        {
            this.recordLength.Data = MessageUtil.GetSize(paramList);
        }

         #region ApData Members
        public override ApDataType Type
        {
            get { return ApDataType.AP_STRING_UTF8; }
        }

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

            // The length argument is not used. Fields are read from startIndex in paramList order,
            // which refills recordLength and so changes the value DataLength returns.
            MessageUtil.ParseIntoParametersList(paramList, data, startIndex);
        }

        #endregion Members
        public override string ToString()
        {
            return "SystemDrive[ " + DriveName + " " + FileSystem + " ]";
        }
    }
}
