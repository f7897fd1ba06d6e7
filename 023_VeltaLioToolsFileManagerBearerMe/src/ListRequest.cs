/*
 * Plain list request carrying only a Unicode canonical path, which callers set through the public
 * canonicalPath field. The encoded path is the whole body, and __Parse reads it from offset 0 to
 * the end of the buffer.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class ListRequest : FileManagerCommandRequest
    {
        public STRING_UNICODE canonicalPath = new STRING_UNICODE();
        public ListRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.LIST;
        }

        protected override byte[] __GetBytes()
        {
            byte [] data = new byte[this.canonicalPath.DataLength];

            System.Buffer.BlockCopy(this.canonicalPath.Convert(), 0, data, 0, 
                this.canonicalPath.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.canonicalPath.Parse(data, 0, data.Length);
        }
    }
}
