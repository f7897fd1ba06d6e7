using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    /// <summary>
    /// Asks for the contents of a folder. The body is only the full path.
    /// </summary>
    public class ListRequest : BearerRequestMessage
    {
        private STRING_UNICODE fullPath = new STRING_UNICODE();

        public ListRequest()
        {
            classID = (int)BearerMessages.FileManagerClassID.LIST;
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

            // The whole buffer length is passed, so the path is taken to fill the body from index
            // 0.
            fullPath.Parse(data, 0, data.Length);
        }
    }
}
