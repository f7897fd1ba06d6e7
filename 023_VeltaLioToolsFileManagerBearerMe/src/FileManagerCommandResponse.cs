using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    /// <summary>
    /// File manager command response message.
    /// Data while Parsing and saving the output has the following format:
    /// 
    /// sizeof(byte) + N + M
    /// 
    /// byte cmdResponse;
    /// N bytes Response message
    /// M bytes additional command data.
    /// 
    /// NOTE: This message is maintained to keep support backward compatibility 
    /// with clients sending this message type.
    /// </summary>
    /// 
    public abstract class FileManagerCommandResponse : VeltaLio.Tools.Messages.BearerResponseMessage
    {
        #region FileManagerCommandResponse

        /// <summary>
        /// Subclasses return their own payload, which is written after the status byte and the
        /// message text; null means there is no payload.
        /// </summary>
        abstract protected byte[] __GetBearerResponseMsgBytes();
        /// <summary>
        /// startIndex is the offset of the subclass payload, just past the status byte and the
        /// message text.
        /// </summary>
        abstract protected void __ParseBearerResponseMsg(byte[] data, int startIndex);

        private UINT_8 cmdResponse = new UINT_8(); // 'true' or 'false' based on whether the command failed or succeeded
        private STRING_UNICODE message = new STRING_UNICODE();
        public FileManagerCommandResponse(VeltaLio.Tools.Messages.BearerRequestMessage req)
            : base(req)
        {
        }
        public FileOperationStatus CommandResponse
        {
            get
            {
                // The status byte has to name a defined FileOperationStatus, or Enum.Parse throws
                // when the value is read.
                return (FileOperationStatus)Enum.Parse(typeof(FileOperationStatus),
                    this.cmdResponse.Data.ToString(), true);
            }
            set
            {
                this.cmdResponse.Data = (System.Byte)value;
            }
        }       		

        public string Message
        {
            get
            {
                return this.message.Data;
            }
            set
            {
                this.message.Data = value;
            }
        }       

        /// <summary>
        /// The layout is status byte, then message text, then the subclass payload. A subclass with
        /// no payload gives a body of status plus message only.
        /// </summary>
        protected sealed override byte[] GetBearerResponseMsgBytes()
        {
            byte[] oMsgBytes = this.__GetBearerResponseMsgBytes();
            int sLen = 0;
            if (oMsgBytes == null)
            {
                sLen = 0;
            }
            else
            {
                sLen = oMsgBytes.Length;
            }
            byte[] bytes = new byte[sLen +
                    this.cmdResponse.DataLength +
                    this.message.DataLength];
            int index = 0;
            System.Buffer.BlockCopy(this.cmdResponse.Convert(), 0, bytes, index, this.cmdResponse.DataLength);
            index += this.cmdResponse.DataLength;
            System.Buffer.BlockCopy(this.message.Convert(), 0, bytes, index, this.message.DataLength);
            index += this.message.DataLength;
            if (oMsgBytes != null)
            {
                System.Buffer.BlockCopy(oMsgBytes, 0, bytes, index, oMsgBytes.Length);
            }
            return bytes;
        }

        protected sealed override void ParseBearerResponseMsg(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            // The status byte is always at offset 0; the message text starts right after it.
            this.cmdResponse.Parse(data, 0, data.Length); // cmdResponse

            this.message.Parse(data, 
                this.cmdResponse.DataLength,
                0);

            // The subclass payload begins where the status byte and the message text end.
            this.__ParseBearerResponseMsg(data, this.cmdResponse.DataLength + this.message.DataLength);
        }
        #endregion
    }
}
