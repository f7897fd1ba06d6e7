/*
 * Describes a local file copy. The request sends a session ID, a source path and a destination
 * path as three strings end to end. The response repeats the session ID and reports a segment size
 * as an INT_32 and a file size as an INT_64. Both sides derive each field's offset from the
 * DataLength of the fields before it, so serialization and parsing must keep the same order. The
 * response copies the session ID from its request and exposes it read-only.
 */
using System;
using System.Text;
using VeltaLio.Tools;
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileCopyLocalRequest:VeltaLio.Tools.Messages.BearerRequestMessage
    {
        private STRING_UNICODE sessionID;
        private STRING_UNICODE sourceFile;
        private STRING_UNICODE destinationFile;

        public FileCopyLocalRequest()
        {
            this.classID=(short)BearerMessageID.FILECOPYLOCAL;
            sessionID=new STRING_UNICODE();
            sourceFile=new STRING_UNICODE();
            destinationFile=new STRING_UNICODE();
        }
        public string SessionID
        {
            get{return sessionID.Data;}
            set{sessionID.Data=value;}
        }
        public string SourceFile
        {
            get{return sourceFile.Data;}
            set{sourceFile.Data=value;}
        }

        public string DestinationFile
        {
            get{return destinationFile.Data;}
            set{destinationFile.Data=value;}
        }

        protected override System.Byte[] __GetBytes()
        {
            int startIndex=0;
            // For example, with a session ID of 20 bytes, a source of 40 and a destination of 60,
            // the buffer is 120 bytes, with the source at offset 20 and the destination at offset
            // 60.
            System.Byte[] result = new System.Byte[sessionID.DataLength+sourceFile.DataLength+destinationFile.DataLength];
            System.Buffer.BlockCopy(sessionID.Convert(),0,result,startIndex,sessionID.DataLength);
            startIndex+=sessionID.DataLength;
            System.Buffer.BlockCopy(sourceFile.Convert(),0,result,startIndex,sourceFile.DataLength);
            startIndex+=sourceFile.DataLength;
            System.Buffer.BlockCopy(destinationFile.Convert(),0,result,startIndex,destinationFile.DataLength);
            
            return result;
        }

        protected override void __Parse(System.Byte[] data)
        {
            if(data==null) throw new System.ArgumentNullException("data");

            // Each later offset is the sum of the lengths parsed before it, so sessionID must be
            // parsed first for sourceFile to start in the right place.
            sessionID.Parse(data,0,0);
            sourceFile.Parse(data,sessionID.DataLength,0);
            destinationFile.Parse(data,sessionID.DataLength+sourceFile.DataLength,0);
        }

    }

    public class FileCopyLocalResponse:FileManagerCommandResponse
    {
        private STRING_UNICODE sessionID;
        private INT_32 segmentSize;
        private INT_64 fileSize;

        /// <summary>
        /// A null request is tolerated, and the session ID is then not copied.
        /// </summary>
        public FileCopyLocalResponse(FileCopyLocalRequest req):base(req)
        {
            this.classID=(short)BearerMessageID.FILECOPYLOCAL;
            sessionID=new STRING_UNICODE();
            segmentSize=new INT_32();
            fileSize=new INT_64();
            if(req != null)
                this.sessionID.Data = req.SessionID;

        }
        public string SessionID
        {
            // Read-only: set only from the request in the constructor or by
            // __ParseBearerResponseMsg.
            get{return sessionID.Data;}
        }
        public int SegmentSize
        {
            get{return segmentSize.Data;}
            set{segmentSize.Data=value;}
        }
        public long FileSize
        {
            get{return fileSize.Data;}
            set{fileSize.Data = value;}
        }

        protected override System.Byte[] __GetBearerResponseMsgBytes()
        {
            // Layout is session ID, then the segment size at sessionID.DataLength, then the file
            // size after both, the same offsets the parser computes from startIndex.
            System.Byte[] result=new System.Byte[sessionID.DataLength+segmentSize.DataLength+fileSize.DataLength];
            System.Buffer.BlockCopy(sessionID.Convert(),0,result,0,sessionID.DataLength);
            System.Buffer.BlockCopy(segmentSize.Convert(),0,result,sessionID.DataLength,segmentSize.DataLength);
            System.Buffer.BlockCopy(fileSize.Convert(),0,result,sessionID.DataLength+segmentSize.DataLength,fileSize.DataLength);
            return result;

        }

        protected override void __ParseBearerResponseMsg(System.Byte[] data, int startIndex)
        {
            if(data==null) throw new System.ArgumentNullException("data");
            // Offsets are relative to startIndex, so the segment size is read at startIndex plus
            // sessionID.DataLength, and the file size follows it.
            sessionID.Parse(data,startIndex,0);
            segmentSize.Parse(data,startIndex+sessionID.DataLength,0);
            fileSize.Parse(data,startIndex+sessionID.DataLength+segmentSize.DataLength,0);

        }



    }
}
