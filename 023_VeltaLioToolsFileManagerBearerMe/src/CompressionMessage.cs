/*
 * Serializes the compression command family. A request names a compression type, a session, a
 * destination file and a list of _File entries. A response and a post message report a status, a
 * log text and byte progress for a session, and an abort request and response pair is keyed by
 * session ID. Every message lays its fields end to end with no gaps, and each parser walks the
 * same order, advancing an offset by each field's DataLength after parsing it, so variable-length
 * fields must report their own size. Responses copy the session ID from the request they are built
 * from, and response parsing starts at the index the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VeltaLio.Tools;
namespace VeltaLio.Tools.FileManager.BearerMessages
{
    /// <summary>
    /// The file count travels as a single UINT_8 in this request, whereas CompressionExRequest uses
    /// a UINT_32 for the same slot.
    /// </summary>
    public class CompressionRequest:FileManagerCommandRequest
    {
        private STRING_UNICODE compressionType;
        private STRING_UNICODE sessionID;
        private STRING_UNICODE fileName;
        /// <summary>
        /// Entries keep insertion order, and __GetBytes writes them in that order right after the
        /// count.
        /// </summary>
        private System.Collections.Generic.List<_File> list;

        public CompressionRequest()
        {
            this.classID=(short)BearerMessageID.COMPRESSION;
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
        /// The setter replaces the list reference outright, so a null list makes __GetBytes and
        /// __Parse throw at their first access to it.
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
        /// ToArray returns a new array, so resizing or reordering it leaves the request's list
        /// untouched, although the _File objects themselves are shared.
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
            UINT_8 headcount = new UINT_8();
            // The entry count is cast to a byte before any entry is written, and it sits between
            // the destination name and the first entry.
            headcount.Data = (byte)totalfiles;

            int totalLen=0;
            for(int i=0;i<list.Count;i++)
            {
                totalLen+=list[i].DataLength;
            }
            // The size is the sum of every field's DataLength. For example, with type 10 bytes,
            // session 20, name 30, a one-byte count and files of 50 and 70, the buffer is 181
            // bytes and the files start at offsets 61 and 111.
            System.Byte[] result=new System.Byte[compressionType.DataLength+sessionID.DataLength
                +fileName.DataLength+totalLen+headcount.DataLength];
            // Each BlockCopy moves exactly DataLength bytes, so the lengths used to size the
            // buffer and to advance locIndex must match what Convert produces.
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
        /// Reads the fields in the order __GetBytes wrote them. The sessionID and fileName offsets
        /// are summed from the preceding DataLength values, which gives the same value locIndex
        /// holds at those points.
        /// </summary>
        protected override void __Parse(System.Byte[] data)
        {
            if(data==null) throw new System.ArgumentNullException("data");

            UINT_8 headcount=new UINT_8();

            int locIndex = 0;
            compressionType.Parse(data,0,0);
            locIndex=compressionType.DataLength;
            sessionID.Parse(data,compressionType.DataLength,0);
            locIndex+=sessionID.DataLength;
            fileName.Parse(data,compressionType.DataLength+sessionID.DataLength,0);
            locIndex+=fileName.DataLength;

            // The count read here bounds the loop below, so a message with a count of zero reads
            // nothing after it.
            headcount.Parse(data,locIndex,0);
            locIndex+=headcount.DataLength;

            // Each parsed entry starts where the previous one ended, and entries are appended to
            // whatever the list already holds rather than replacing it.
            for(int i=0;i<headcount.Data;i++)
            {
                _File tempfile=new _File();
                tempfile.Parse(data,locIndex,0);
                locIndex+=tempfile.DataLength;
                list.Add(tempfile);
            }

        }

    

     }

    public class CompressionResponse:FileManagerCommandResponse
    {
        private STRING_UNICODE sessionID;
        private INT_64 status;
        private STRING_UNICODE log;
        private INT_64 totalBytes;
        private INT_64 noOfBytesProcessed;

        /// <summary>
        /// A null request is tolerated: the session ID is then left as a fresh STRING_UNICODE holds
        /// it instead of being copied.
        /// </summary>
        public CompressionResponse(CompressionRequest request):base(request)
        {
            this.classID=(short)BearerMessageID.COMPRESSION;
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
        /// Only the low byte of the enum value is stored, because the unchecked cast drops higher
        /// bits, so an underlying value of 258 would read back as 2. The getter turns the INT_64
        /// back into the enum through Enum.ToObject.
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
        /// Layout is sessionID, status, log, totalBytes and noOfBytesProcessed end to end, and the
        /// buffer is sized from the same DataLength values that advance locIndex.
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
        /// Offsets begin at startIndex, the position the caller supplies, and then follow the same
        /// field order as __GetBearerResponseMsgBytes.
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

    public class CompressionAbortRequest:FileManagerCommandRequest
    {
        private STRING_UNICODE sessionID;

        public CompressionAbortRequest()
        {
            this.classID=(short)BearerMessageID.COMPRESSIONABORT;
            sessionID=new STRING_UNICODE();

        }
        public string SessionID
        {
            get{return sessionID.Data;}
            set{sessionID.Data=value;}
        }

        /// <summary>
        /// The payload is the converted session ID alone, and __Parse reads it back from offset 0.
        /// </summary>
        protected override System.Byte[] __GetBytes()
        {



            return sessionID.Convert();
        }

        protected override void __Parse(System.Byte[] data)
        {
            if(data==null) throw new System.ArgumentNullException("data");


            sessionID.Parse(data,0,0);
        }

    }


    public class CompressionAbortResponse:FileManagerCommandResponse
    {
        private STRING_UNICODE sessionID;
        private INT_64 status;

        /// <summary>
        /// Copies the session ID from the request being aborted when one is given. The status is
        /// reachable only through the Status property further down.
        /// </summary>
        public CompressionAbortResponse(CompressionAbortRequest request):base(request)
        {
            this.classID=(short)BearerMessageID.COMPRESSIONABORT;
            sessionID=new STRING_UNICODE();
            status=new INT_64();
            if(request != null)
                this.sessionID.Data = request.SessionID;

        }

        protected override System.Byte[] __GetBearerResponseMsgBytes()
        {
            int locIndex = 0;
            // Status follows the session ID directly, at offset sessionID.DataLength.
            System.Byte[] result=new System.Byte[sessionID.DataLength+status.DataLength];
            System.Buffer.BlockCopy(sessionID.Convert(),0,result,locIndex,sessionID.DataLength);
            locIndex=sessionID.DataLength;
            System.Buffer.BlockCopy(status.Convert(),0,result,locIndex,status.DataLength);


            return result;

        }

        protected override void __ParseBearerResponseMsg(System.Byte[] data, int startIndex)
        {
            int locIndex=startIndex;
            if(data==null) throw new System.ArgumentNullException("data");
            sessionID.Parse(data,locIndex,0);
            locIndex+=sessionID.DataLength;

            status.Parse(data,locIndex,0);
            locIndex+=status.DataLength;

        }

        public string SessionID
        {
            get{return sessionID.Data;}
            set{sessionID.Data=value;}
        }

        /// <summary>
        /// Follows the same low-byte rule as CompressionResponse.Status.
        /// </summary>
        public CompressionAbortStatus Status
        {
            get{
                return (CompressionAbortStatus)System.Enum.ToObject(typeof(CompressionAbortStatus),status.Data);}
            set{
                byte temp;
                unchecked
                {
                    temp=(byte)value;
                }
                status.Data = temp;
            }
        }
    }



    /// <summary>
    /// Carries the same five fields in the same order as CompressionResponse but is built without a
    /// request, so SessionID is not filled in automatically and __Parse starts at offset 0.
    /// </summary>
    public class CompressionPost:VeltaLio.Tools.Messages.BearerPostMessage
    {
        private STRING_UNICODE sessionID;
        private INT_64 status;
        private STRING_UNICODE log;
        private INT_64 totalBytes;
        private INT_64 noOfBytesProcessed;

        public CompressionPost()
        {
            this.classID=(short)BearerMessageID.COMPRESSIONPOST;
            sessionID=new STRING_UNICODE();
            status=new INT_64();
            log=new STRING_UNICODE();
            totalBytes=new INT_64();
            noOfBytesProcessed=new INT_64();


        }
        public string SessionID
        {
            get{return sessionID.Data;}
            set{sessionID.Data=value;}
        }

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


        protected override System.Byte[] __GetBytes()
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



            return result;
        }

        /// <summary>
        /// Mirrors __GetBytes field by field, and each offset depends on the length of the previous
        /// field.
        /// </summary>
        protected override void __Parse(System.Byte[] data)
        {
            int locIndex = 0;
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
        }

    }
}
