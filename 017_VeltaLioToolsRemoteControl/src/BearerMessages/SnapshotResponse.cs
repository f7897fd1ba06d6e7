/*
 * Carries a screen snapshot returned by the device: one orientation byte, the image bytes, then
 * the display id. Orientation is stored as a code from 0 to 3 and exposed as degrees. The display
 * id starts as the request's id, and parsing only overwrites it when enough bytes follow the
 * image, so shorter replies keep the requested display.
 */
using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Holds a snapshot response from the remote device.
    /// </summary>
    /// <see cref="BearerResponseMessage"/>
    /// <see cref="UINT_8"/>
    /// <see cref="ARRAY_RAWBYTE"/>
    public class SnapshotResponse : BearerResponseMessage
    {
        /// <summary>
        /// Raw orientation code as sent on the wire, not degrees; see Orientation for the mapping.
        /// </summary>
        private byte orientation;
        private ARRAY_RAWBYTE imgBytes;
        private INT_32 displayId;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SnapshotResponse(SnapshotRequest req)
            : base(req)
        {
            imgBytes = new ARRAY_RAWBYTE();
            displayId = new INT_32();
            displayId.Data = req?.DisplayId ?? 0;
        }

        /// <summary>
        /// The device screen orientation at the time of sending the snapshot.
        /// </summary>
        public int Orientation
        {
            get
            {
                // Codes map to quarter turns, so 2 reads as 180; any code above 3 reads as 0
                // instead of failing.
                switch (orientation)
                {
                    case 0:
                        return 0;
                    case 1:
                        return 90;
                    case 2:
                        return 180;
                    case 3:
                        return 270;
                    default:
                        return 0;
                }
            }
            set
            {
                // Only exactly 0, 90, 180 and 270 are accepted; 90 stores 0x01, while a value such
                // as 45 or -90 throws.
                switch (value)
                {
                    case 0:
                        orientation = 0x00;
                        break;
                    case 90:
                        orientation = 0x01;
                        break;
                    case 180:
                        orientation = 0x02;
                        break;
                    case 270:
                        orientation = 0x03;
                        break;
                    default:
                        throw new Exception(String.Format("{0} Orientation.Set Unexpected orientation: {1}", nameof(SnapshotResponse), value));
                }
            }
        }

        /// <summary>
        /// The bitmap data of the image.
        /// </summary>
        public byte[] Bitmap
        {
            get { return imgBytes.Data; }
            set { imgBytes.Data = value; }
        }

        /// <summary>
        /// A display id number used for dual screen target devices. A value of
        /// 0 indicates default value for single display targets.
        /// </summary>
        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        /// <see cref="BearerRequestMessage.GetBearerResponseMsgBytes()"/>
        protected override byte[] GetBearerResponseMsgBytes()
        {
			// The size is one orientation byte plus the image field and display id lengths as they
			// report at this moment.
			byte[] returnBytes = new byte[1 + imgBytes.DataLength + displayId.DataLength];
            int index = 0;
            returnBytes[index] = this.orientation;
            index += 1;
            Buffer.BlockCopy(imgBytes.Convert(), 0, returnBytes, index, imgBytes.DataLength);
            index += imgBytes.DataLength;
            Buffer.BlockCopy(displayId.Convert(), 0, returnBytes, index, displayId.DataLength);
            return returnBytes;
        }

        /// <see cref="BearerRequestMessage.ParseBearerResponseMsg()"/>
        protected override void ParseBearerResponseMsg(byte[] data)
        {
            int index = 0;
            this.orientation = data[index];
            index += 1;
            imgBytes.Parse(data, index);
            // The display id's offset depends on the image field's length after parsing, so the
            // image must be parsed first.
            index += imgBytes.DataLength;
            // When the reply ends after the image, the display id keeps the value copied from the
            // request in the constructor.
            if (data.Length >= index + displayId.DataLength)
            {
                displayId.Parse(data, index);
            }
        }
    }
}
