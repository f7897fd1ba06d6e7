/*
 * Plain list reply: after the shared status and message, the body is the single ASCII string held
 * in the public fileList field. It is parsed from startIndex, the offset just past that prefix.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class ListResponse : FileManagerCommandResponse
    {
        public STRING_ASCII fileList = new STRING_ASCII();

        public ListResponse(ListRequest request)
            :base(request)
        {
            this.classID = (byte)FileManagerClassID.LIST;
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {

            byte[] data = new byte[this.fileList.DataLength];

            this.fileList.Convert().CopyTo(data, 0);

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            this.fileList.Parse(data, startIndex, 0);
        }
    }
}
