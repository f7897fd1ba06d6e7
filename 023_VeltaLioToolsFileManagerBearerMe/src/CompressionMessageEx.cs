/*
 * Extended form of the compression command. The request and response keep the same fields and
 * order as the plain compression pair, under the COMPRESSIONEX message ID. The file count is held
 * in a UINT_32 instead of a UINT_8, so the list size is not squeezed into one byte. Serialization
 * lays the compression type, session, destination name, count and entries end to end, and parsing
 * walks them in that order using each field's DataLength. The response copies the request's
 * session ID and reports status, a log and byte progress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VeltaLio.Tools;
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class CompressionExRequest:FileManagerCommandRequest
    {
        private STRING_UNICODE compressionType;
        private STRING_UNICODE sessionID;
        private STRING_UNICODE fileName;
        private System.Collections.Generic.List<_File> list;

        public CompressionExRequest()
        {
            this.classID=(short)BearerMessageID.COMPRESSIONEX;
            sessionID=new STRING_UNICODE();
            fileName=new STRING_UNICODE();
            compressionType=new STRING_UNICODE();
            list = new System.Collections.Generic.List<_File>();
        }

        public string CompressionType
        {
            get {return compressionType.Data;}
            set {compressionType.Data = value;}
        }

        public string DestinationFileName
        {
            get {return fileName.Data;}
            set {fileName.Data = value;}
        }

        /// <summary>
        /// Replacing the list with null makes the next __GetBytes or __Parse throw when it touches
        /// the list.
        /// </summary>
        public System.Collections.Generic.List<_File> FilesAndFolderList
        {
            get { return this.list; }
            set { this.list = value; }
        }

        public void AddFile(_File file)
        {
            this.list.Add(file);
        }

        /// <summary>
        /// Returns a new array, so changes to it do not alter the request's list, though the _File
        /// objects are shared.
        /// </summary>
        public _File[] GetFilesAndFolders()
        {
            return this.list.ToArray();
        }
        public string SessionID
        {
            get{return sessionID.Data;}
            set{sessionID.Data=value;}
        }
        protected override System.Byte[] __GetBytes()
        {
            int locIndex = 0;


            int totalfiles = list.Count;
            UINT_32 headcount = new UINT_32();
            // The int count is cast to uint, so a list of n entries writes n into the four-byte
            // count slot.
            headcount.Data = (uint)totalfiles;

            int totalLen=0;
            for(int i=0;i<list.Count;i++)
            {
                totalLen+=list[i].DataLength;
            }
            // For example, with type 10 bytes, session 20, name 30, a 4-byte count and files of 50
            // and 70, the buffer is 184 bytes and the files start at offsets 64 and 114.
            System.Byte[] result=new System.Byte[compressionType.DataLength+sessionID.DataLength
                +fileName.DataLength+totalLen+headcount.DataLength];
            System.Buffer.BlockCopy(compressionType.Convert(),0,result,locIndex,compressionType.DataLength);

            locIndex+=compressionType.DataLength;

            System.Buffer.BlockCopy(sessionID.Convert(),0,result,locIndex,sessionID.DataLength);

            locIndex+=sessionID.DataLength;
            System.Buffer.BlockCopy(fileName.Convert(),0,result,locIndex,fileName.DataLength);

            locIndex+=fileName.DataLength;
            System.Buffer.BlockCopy(headcount.Convert(),0,result,locIndex,headcount.DataLength);

            locIndex+=headcount.DataLength;

            for(int i=0;i<list.Count;i++)
            {
                System.Buffer.BlockCopy(list[i].Convert(),0,result,locIndex,list[i].DataLength);
                locIndex+=list[i].DataLength;
            }
            

            return result;


        }

        /// <summary>
        /// Reads the fields back in the order __GetBytes wrote them, summing the preceding
        /// DataLength values to find each string's offset.
        /// </summary>
        protected override void __Parse(System.Byte[] data)
        {
            if(data==null) throw new System.ArgumentNullException("data");

            UINT_32 headcount=new UINT_32();

            int locIndex = 0;
            compressionType.Parse(data,0,0);
            locIndex=compressionType.DataLength;
            sessionID.Parse(data,compressionType.DataLength,0);
            locIndex+=sessionID.DataLength;
            fileName.Parse(data,compressionType.DataLength+sessionID.DataLength,0);
            locIndex+=fileName.DataLength;

            headcount.Parse(data,locIndex,0);
            locIndex+=headcount.DataLength;

            // The file entries are read with their own cursor, starting just after the count, and
            // locIndex stays at that point.
            int fileindex = locIndex;

            // A count of zero reads nothing further, and each parsed entry is appended to the
            // existing list.
            for(int i=0;i<headcount.Data;i++)
            {
                _File tempfile=new _File();
                tempfile.Parse(data,fileindex,0);
                fileindex+=tempfile.DataLength;
                list.Add(tempfile);
            }

        }

    

     }

    public class CompressionExResponse:FileManagerCommandResponse
    {
        private STRING_UNICODE sessionID;
        private INT_64 status;
        private STRING_UNICODE log;
        private INT_64 totalBytes;
        private INT_64 noOfBytesProcessed;

        /// <summary>
        /// When a request is supplied, its session ID is copied so the response names the same
        /// session.
        /// </summary>
        public CompressionExResponse(CompressionExRequest request):base(request)
        {
            this.classID=(short)BearerMessageID.COMPRESSIONEX;
            sessionID=new STRING_UNICODE();
            status=new INT_64();
            log=new STRING_UNICODE();
            totalBytes=new INT_64();
            noOfBytesProcessed=new INT_64();

            if(request != null)
                this.sessionID.Data = request.SessionID;

        }

        public string SessionID
        {
            get{return sessionID.Data;}
            set{sessionID.Data=value;}
        }

        /// <summary>
        /// The unchecked cast keeps only the low byte of the enum value, and the getter widens the
        /// stored INT_64 back through Enum.ToObject.
        /// </summary>
        public CompressionOperationStatus Status
        {
            get{
                return (CompressionOperationStatus)System.Enum.ToObject(typeof(CompressionOperationStatus),status.Data);}
            set{
                byte temp;
                unchecked
                {
                    temp=(byte)value;
                }
                status.Data = temp;
            }
        }

        public string Log
        {
            get{return log.Data;}
            set{log.Data=value;}
        }
        public long TotalBytes
        {
            get{ return totalBytes.Data;}
            set{totalBytes.Data=value;}
        }
        public long NoOfBytesProcessed
        {
            get{ return noOfBytesProcessed.Data;}
            set{noOfBytesProcessed.Data=value;}
        }

        /// <summary>
        /// Writes the five fields end to end in the same order the parser reads them, and the
        /// buffer is sized by their combined DataLength.
        /// </summary>
        protected override System.Byte[] __GetBearerResponseMsgBytes()
        {
            int locIndex = 0;
            System.Byte[] result=new System.Byte[sessionID.DataLength+status.DataLength
                +log.DataLength+totalBytes.DataLength
                +noOfBytesProcessed.DataLength];
            System.Buffer.BlockCopy(sessionID.Convert(),0,result,locIndex,sessionID.DataLength);

            locIndex=sessionID.DataLength;
            System.Buffer.BlockCopy(status.Convert(),0,result,locIndex,status.DataLength);

            locIndex+=status.DataLength;
            System.Buffer.BlockCopy(log.Convert(),0,result,locIndex,log.DataLength);

            locIndex+=log.DataLength;
            System.Buffer.BlockCopy(totalBytes.Convert(),0,result,locIndex,totalBytes.DataLength);

            locIndex+=totalBytes.DataLength;
            System.Buffer.BlockCopy(noOfBytesProcessed.Convert(),0,result,locIndex,noOfBytesProcessed.DataLength);

            locIndex+=noOfBytesProcessed.DataLength;


            return result;

        }

        /// <summary>
        /// Parsing begins at the caller's startIndex rather than 0, and the offset advances by each
        /// field's DataLength in turn.
        /// </summary>
        protected override void __ParseBearerResponseMsg(System.Byte[] data, int startIndex)
        {
            int locIndex = startIndex;
            if(data==null) throw new System.ArgumentNullException("data");

                sessionID.Parse(data,locIndex,0);
                locIndex+=sessionID.DataLength;

                status.Parse(data,locIndex,0);
                locIndex+=status.DataLength;

                log.Parse(data,locIndex,0);
                locIndex+=log.DataLength;

                totalBytes.Parse(data,locIndex,0);
                locIndex+=totalBytes.DataLength;

                noOfBytesProcessed.Parse(data,locIndex,0);
                locIndex+=noOfBytesProcessed.DataLength;

        }



    }
}
