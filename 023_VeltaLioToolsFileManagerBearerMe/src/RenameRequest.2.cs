/*
 * Asks for an item to be renamed, carrying the current name and the new name as two consecutive
 * Unicode strings. The reply, RenameResponse, has no body of its own.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class RenameRequest : BearerRequestMessage
    {
        private STRING_UNICODE name;
        private STRING_UNICODE newName;

        public RenameRequest()
        {
            classID = (int)FileManagerClassID.RENAME;

            this.name = new STRING_UNICODE();
            this.newName = new STRING_UNICODE();
        }

        public String Name
        {
            get { return this.name.Data; }
            set { this.name.Data = value; }
        }

        public String NewName
        {
            get { return this.newName.Data; }
            set { this.newName.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            byte[] data = new byte[name.DataLength + newName.DataLength];
            Buffer.BlockCopy(name.Convert(), 0, data, 0, name.DataLength);
            Buffer.BlockCopy(newName.Convert(), 0, data, name.DataLength, newName.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            name.Parse(data, 0, 0);
            // NewName begins where Name ends, at the DataLength the first field reports after
            // parsing. Swapping the order here or in __GetBytes would exchange the old and new
            // names.
            newName.Parse(data, name.DataLength, 0);
        }
    }
}
