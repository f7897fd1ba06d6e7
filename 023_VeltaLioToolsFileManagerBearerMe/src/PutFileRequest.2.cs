/*
 * Asks to send a file to the other side, carrying a session ID, the remote file name and the total
 * size, in that order. PutFileResponse echoes the session ID and returns a segment size and a
 * compression code.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class PutFileRequest : BearerRequestMessage
    {
        private STRING_UNICODE sessionID;
        private STRING_UNICODE remoteFile;
        private INT_64 fileSize;

        public PutFileRequest()
        {
            classID = (int)FileManagerClassID.PUT_FILE;
            this.sessionID = new STRING_UNICODE();
            this.remoteFile = new STRING_UNICODE();
            this.fileSize = new INT_64();
        }

        public long FileSize
        {
            get { return this.fileSize.Data; }
            set { this.fileSize.Data = value; }
        }

        public string SessionID
        {
            get { return this.sessionID.Data; }
            set { this.sessionID.Data = value; }
        }

        public string RemoteFileName
        {
            get { return this.remoteFile.Data; }
            set { this.remoteFile.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            // The buffer is exactly the three field lengths. The running offset lastElementLength
            // places each field directly after the previous one.
            byte[] data = new byte[sessionID.DataLength + remoteFile.DataLength + fileSize.DataLength];
            int lastElementLength = 0;

            Buffer.BlockCopy(sessionID.Convert(), 0, data, lastElementLength, sessionID.DataLength);
            lastElementLength += sessionID.DataLength;

            Buffer.BlockCopy(remoteFile.Convert(), 0, data, lastElementLength, remoteFile.DataLength);
            lastElementLength += remoteFile.DataLength;

            Buffer.BlockCopy(fileSize.Convert(), 0, data, lastElementLength, fileSize.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Parsing reads the same three fields in the same order, advancing by each field's
            // DataLength as reported after it is parsed. The file size therefore starts after both
            // strings.
            int startIdx;
            startIdx = 0;
            sessionID.Parse(data, startIdx, 0);
            startIdx += sessionID.DataLength;

            remoteFile.Parse(data, startIdx, 0);
            startIdx += remoteFile.DataLength;

            fileSize.Parse(data, startIdx, 0);
        }
    }
}
