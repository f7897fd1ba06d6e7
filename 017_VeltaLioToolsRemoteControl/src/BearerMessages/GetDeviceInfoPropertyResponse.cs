/*
 * Response to GetDeviceInfoPropertyRequest whose whole payload is the property value as one
 * Unicode string. It is written at offset zero and read back from offset zero.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class GetDeviceInfoPropertyResponse : Messages.BearerResponseMessage
    {
        STRING_UNICODE propValue = new STRING_UNICODE();
        public GetDeviceInfoPropertyResponse(GetDeviceInfoPropertyRequest req)
            : base(req)
        {}

        public string PropertyValue 
        {
            get { return propValue.Data; }
            set { propValue.Data = value; }
        }
	    #region implementation
        
        protected override byte[] GetBearerResponseMsgBytes()
        {
            byte[] retValue = null;

            // The buffer is sized from the string field's DataLength, which is measured after
            // PropertyValue has been set.
            retValue = new byte[propValue.DataLength];
            Buffer.BlockCopy (propValue.Convert(), 0, retValue, 0, propValue.DataLength);
            return retValue;            
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // There is no null check, so the string is parsed from the start of whatever data is
            // passed.
            propValue.Parse(data, 0, 0);
        }

        #endregion
    }
}
