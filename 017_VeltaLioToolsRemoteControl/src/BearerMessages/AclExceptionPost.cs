/*
 * Carries an ACL exception notice as a bearer post whose whole payload is one byte-sized field
 * holding the AclExceptionType; __GetBytes emits that field's bytes and __Parse reads them back
 * from the start of the payload.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class AclExceptionPost : BearerPostMessage
    {
        readonly UINT_8 exceptionType = new UINT_8();

        public AclExceptionPost()
            : base()
        {
            classID = (byte)Common.BearerMessageId.AclException;
        }

        public AclExceptionType ExceptionType
        {
            get { return (AclExceptionType)exceptionType.Data; }
            set { exceptionType.Data = (byte)value; }
        }

        protected override byte[] __GetBytes()
        {
            return exceptionType.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            exceptionType.Parse(data, 0, data.Length);
        }
    }
}
