/*
 * Answers a RenameRequest with no body of its own: serialising returns null and parsing reads
 * nothing. Only what the base response class carries reaches the wire.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class RenameResponse : FileManagerCommandResponse
    {
        public RenameResponse(RenameRequest request)
            : base(request)
        {
            classID = (int)FileManagerClassID.RENAME;
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            return null;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
        }
    }
}
