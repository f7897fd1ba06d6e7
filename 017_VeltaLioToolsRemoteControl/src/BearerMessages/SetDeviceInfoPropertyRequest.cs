using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Device Request message for set device Information.
    /// </summary>
    /// <see cref="BearerRequestMessage"/>
    public class SetDeviceInfoPropertyRequest : BearerRequestMessage
    {
        /// <summary>
        /// The property id.
        /// </summary>
        private readonly UINT_32 propId = new UINT_32();

        /// <summary>
        /// The property value.
        /// </summary>
        private readonly STRING_UNICODE propValue = new STRING_UNICODE();

        /// <summary>
        /// Constructor.
        /// </summary>
        public SetDeviceInfoPropertyRequest()
        {
            classID = (byte)BearerClasses.SetDeviceInformationProperty;
        }

        /// <summary>
        /// Parameter to identify the device information property to be set.
        /// </summary>
        public UInt32 PropertyId
        {
            get => propId.Data;
            set => propId.Data = value;
        }

        /// <summary>
        /// The value to be set for the device information property.
        /// </summary>
        public String PropertyValue
        {
            get => propValue.Data;
            set => propValue.Data = value;
        }

        /// <see cref="BearerRequestMessage.GetBytes()"/>
        protected override byte[] __GetBytes()
        {
            // Layout: the property id first, then the Unicode string value.
            var bytes = new Byte[propValue.DataLength + propId.DataLength];
            Buffer.BlockCopy(propId.Convert(), 0, bytes, 0, propId.DataLength);
            Buffer.BlockCopy(propValue.Convert(), 0, bytes, propId.DataLength, propValue.DataLength);
            return bytes;
        }

        /// <see cref="BearerRequestMessage.Parse()"/>
        protected override void __Parse(byte[] data)
        {
            // Null is rejected explicitly; the string starts at offset propId.DataLength.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            propId.Parse(data, 0);
            propValue.Parse(data, propId.DataLength);
        }
    }
};
