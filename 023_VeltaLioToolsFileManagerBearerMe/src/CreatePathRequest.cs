/*
 * Encodes the create command. The request body is a file type byte followed by a Unicode name, and
 * the response carries no body beyond the shared status and message. The request's FileType getter
 * turns the stored byte back into the enum through its decimal text. __Parse reads the type before
 * the name because the name's offset comes from the type's DataLength.
 */
using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class CreateRequest : FileManagerCommandRequest
    {
        UINT_8 type = new UINT_8();
        STRING_UNICODE name = new STRING_UNICODE();

        public CreateRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.CREATE;
        }

        public FileTypeEnum FileType
        {
            get
            {
                return (FileTypeEnum)Enum.Parse(typeof(FileTypeEnum),
                    this.type.Data.ToString(), true);
            }
            set
            {
                this.type.Data = (System.Byte)value;
            }
        }

        public string Name
        {
            get
            {
                return this.name.Data;
            }
            set
            {
                this.name.Data = value;
            }
        }

        protected override byte[] __GetBytes()
        {
            // Example: with a type length of 1 and a name length of 20, the buffer is 21 bytes and
            // the name starts at offset 1.
            byte[] data = new byte[this.type.DataLength + this.name.DataLength];

            System.Buffer.BlockCopy(this.type.Convert(), 0, data, 0,
                this.type.DataLength);

            System.Buffer.BlockCopy(this.name.Convert(), 0, data, this.type.DataLength,
                this.name.DataLength);

            return data;

        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.type.Parse(data, 0, 0);

            this.name.Parse(data, this.type.DataLength, data.Length);
        }
    }

    #region CreateResponse
    public class CreateResponse : FileManagerCommandResponse
    {
        public CreateResponse(CreateRequest request)
            : base(request)
        {
            this.classID = (byte)FileManagerClassID.CREATE;
        }

        /// <summary>
        /// Returning null makes the shared builder append nothing after the message.
        /// </summary>
        protected override byte[] __GetBearerResponseMsgBytes()
        {
            return null;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
        }
    }
    #endregion
}
