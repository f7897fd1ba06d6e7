/*
 * Builds a create request as a one-byte file type followed by a Unicode name.
 */
using System;
using System.Text;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class CreateRequest:VeltaLio.Tools.Messages.BearerRequestMessage
    {
        private UINT_8 type=new UINT_8();

        private STRING_UNICODE name=new STRING_UNICODE();

        public CreateRequest()
        {
            this.classID=(short)BearerMessageID.CREATE;

        }

        public FileTypeEnum FileType
        {
            // Enum.Parse accepts the byte's decimal text, so a byte with no named FileTypeEnum
            // member still returns an enum holding that number instead of throwing.
            get{return (FileTypeEnum)System.Enum.Parse(typeof(FileTypeEnum),type.Data.ToString(),true) ;}
            set{type.Data = (byte)value;}
        }
        public string Name
        {
            get{return name.Data;}
            set{name.Data = value;}
        }



        protected override System.Byte[] __GetBytes()
        {
            System.Byte[] result = new System.Byte[type.DataLength+name.DataLength];
            System.Buffer.BlockCopy(type.Convert(),0,result,0,type.DataLength);
            System.Buffer.BlockCopy(name.Convert(),0,result,type.DataLength,name.DataLength);
            return result;
        }

        protected override void __Parse(System.Byte[] data)
        {
            if(data==null) throw new System.ArgumentNullException("data");

            type.Parse(data,0,0);
            // The name starts right after the type byte, and the whole buffer length is passed as
            // the third argument.
            name.Parse(data,type.DataLength,data.Length);
        }
    }
}
