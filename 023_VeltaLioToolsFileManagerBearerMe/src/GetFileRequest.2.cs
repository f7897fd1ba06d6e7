/*
 * Asks for a file to be sent, carrying a session ID for the transfer and the source file path as
 * two consecutive Unicode strings. GetFileResponse answers it, copying the same session ID.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetFileRequest : BearerRequestMessage
    {
        private STRING_UNICODE sessionID;
        private STRING_UNICODE sourceFile;

        public GetFileRequest()
        {
            classID = (int)FileManagerClassID.GET_FILE;

            sessionID = new STRING_UNICODE();
            sourceFile = new STRING_UNICODE();
        }

        public string SourceFile 
        {
            get { return this.sourceFile.Data; }
            set { this.sourceFile.Data = value; }
        }

        public String SessionID
        {
            get { return this.sessionID.Data; }
            set { this.sessionID.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            byte[] data = new byte[sessionID.DataLength + sourceFile.DataLength];
            Buffer.BlockCopy(sessionID.Convert(), 0, data, 0, sessionID.DataLength);
            Buffer.BlockCopy(sourceFile.Convert(), 0, data, sessionID.DataLength, sourceFile.DataLength);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The path string starts right after the session ID, at the DataLength that field
            // reports once parsed. This matches the layout __GetBytes writes.
            sessionID.Parse(data, 0, 0);
            sourceFile.Parse(data, sessionID.DataLength, 0);
        } 
    }
}
