/*
 * Answers a GetHomePathRequest with one Unicode string, the home path, which makes up the whole
 * body written after the base response data.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetHomePathResponse : FileManagerCommandResponse
    {
        private STRING_UNICODE homePath;

        public GetHomePathResponse(GetHomePathRequest req)
            : base(req)
        {
            classID = (int)FileManagerClassID.GET_HOME_PATH;
          
            // Nothing is copied from the request, unlike the session-based responses. HomePath
            // stays at its default until it is set or parsed.
            homePath = new STRING_UNICODE();
        }

        public String HomePath
        {
            get { return this.homePath.Data; }
            set { this.homePath.Data = value; }
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {

            return homePath.Convert();
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            homePath.Parse(data, startIndex, 0);
        }




    }
}
