/*
 * Requests a listing of the directory at FullPath, with the path as the entire body. Unlike
 * ListRequest it derives from FileManagerCommandRequest and uses the LIST_EX class ID;
 * ListExResponse answers it.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class ListExRequest : FileManagerCommandRequest
    {
        private STRING_UNICODE fullPath = new STRING_UNICODE();

        public ListExRequest()
        {
            classID = (int)FileManagerClassID.LIST_EX;
        }

        public String FullPath
        {
            get { return this.fullPath.Data; }
            set { this.fullPath.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            return fullPath.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            fullPath.Parse(data, 0, data.Length);
        }
    }
}
