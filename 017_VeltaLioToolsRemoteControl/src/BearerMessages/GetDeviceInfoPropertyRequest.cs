/*
 * Request class 58 that asks for one device-info property by numeric ID. The payload is just that
 * ID as an unsigned 32-bit value, written and read at offset zero.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class GetDeviceInfoPropertyRequest : BearerRequestMessage
    {
        /// <summary>
        /// The ID is unsigned, so the full uint range round-trips, with no negative values.
        /// </summary>
        UINT_32 propId = new UINT_32();

        /// <summary>
        /// Constructor
        /// </summary>
        public GetDeviceInfoPropertyRequest(): base()
        {
			classID = 58;
		}

        public uint PropertyId
        {
            get { return propId.Data; }
            set { propId.Data = value; }
        }

        #region implementation

        protected override byte[] __GetBytes()
        {
            byte[] retValue = new byte[propId.DataLength];
            Buffer.BlockCopy(propId.Convert(), 0, retValue, 0, propId.DataLength);
            return retValue;
        }

        protected override void __Parse(byte[] data)
        {
            // A null payload throws ArgumentNullException before the ID is parsed.
            if (data == null)
                throw new ArgumentNullException("data");

            propId.Parse(data, 0, 0);
        }

        #endregion
    }
}
