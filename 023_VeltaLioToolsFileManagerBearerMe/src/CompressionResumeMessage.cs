/*
 * Resumes a compression session. The request carries only the session ID. The response repeats
 * that ID and adds a resume status held in an INT_64, of which only the low byte of the enum value
 * is stored. The response's session ID is read-only and is set from the request at construction or
 * by parsing.
 */
using System;
using System.Text;
using VeltaLio.Tools;
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class CompressionResumeRequest:FileManagerCommandRequest
    {

        private STRING_UNICODE sessionID;

        public CompressionResumeRequest()
        {
            this.classID=(short)BearerMessageID.COMPRESSIONRESUME;
            sessionID=new STRING_UNICODE();
        }
        public string SessionID
        {
            get{return sessionID.Data;}
            set{sessionID.Data=value;}
        }
        protected override System.Byte[] __GetBytes()
        {
            // Copies exactly DataLength bytes of the converted ID, so the payload is the ID's
            // encoded size and nothing more.
            System.Byte[] result = new System.Byte[sessionID.DataLength];
            System.Buffer.BlockCopy(sessionID.Convert(),0,result,0,sessionID.DataLength);

            return result;
        }

        protected override void __Parse(System.Byte[] data)
        {
            if(data==null) throw new System.ArgumentNullException("data");


            sessionID.Parse(data,0,0);
        }

    }

    public class CompressionResumeResponse:FileManagerCommandResponse
    {
        private STRING_UNICODE sessionID;
        private INT_64 compressionResumeStatus;

        public CompressionResumeResponse(CompressionResumeRequest req):base(req)
        {
            this.classID=(short)BearerMessageID.COMPRESSIONRESUME;
            sessionID=new STRING_UNICODE();
            compressionResumeStatus=new INT_64();
            if(req != null)
                this.sessionID.Data = req.SessionID;

        }
        /// <summary>
        /// There is no setter: the value comes from the request passed to the constructor or from
        /// __ParseBearerResponseMsg.
        /// </summary>
        public string SessionID
        {
            get{return sessionID.Data;}

        }
        public CompressionResumeStatus ResumeStatus
        {
            get{
                return (CompressionResumeStatus)System.Enum.ToObject(typeof(CompressionResumeStatus),compressionResumeStatus.Data);}
            set{
                byte temp;
                unchecked
                {
                    temp=(byte)value;
                }
                compressionResumeStatus.Data = temp;
            }
        }

        protected override System.Byte[] __GetBearerResponseMsgBytes()
        {
            System.Byte[] result=new System.Byte[sessionID.DataLength+compressionResumeStatus.DataLength];
            System.Buffer.BlockCopy(sessionID.Convert(),0,result,0,sessionID.DataLength);

            // The status follows straight after the session ID, at the same offset, startIndex
            // plus sessionID.DataLength, that the parser uses.
            System.Buffer.BlockCopy(compressionResumeStatus.Convert(),0,result,sessionID.DataLength,compressionResumeStatus.DataLength);
            return result;

        }

        protected override void __ParseBearerResponseMsg(System.Byte[] data, int startIndex)
        {
            if(data==null) throw new System.ArgumentNullException("data");
            sessionID.Parse(data,startIndex,0);
            compressionResumeStatus.Parse(data,startIndex+sessionID.DataLength,0);

        }



    }
}
