/*
 * Post message class 38 that carries a device orientation as one signed 32-bit value. The
 * Orientation property casts to and from that integer. __GetBytes writes it at offset zero, and
 * __Parse reads it back from offset zero.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Post message for RDC/PC to notify RDA/device Orientation change
    /// </summary>
    public class DeviceOrientationPost : Messages.BearerPostMessage
    {
        /// <summary>
        /// The orientation is stored as a raw integer. Any int round-trips, whether or not it names
        /// an Orientation member.
        /// </summary>
        private INT_32 orientationAngle = new INT_32();
        /// <summary>
        /// Constructor
        /// </summary>
    	public DeviceOrientationPost()
    	{
			classID = 38;
		}

        public Orientation Orientation
        {
            // This is a plain cast with no validation, so unknown angles pass through unchanged.
            get { return (Orientation)orientationAngle.Data; }
            set { orientationAngle.Data = (int)value; }
        }
            
        #region implementation

        protected override byte[] __GetBytes()
        {
            byte[] retValue = new byte[orientationAngle.DataLength];
            orientationAngle.Convert().CopyTo(retValue, 0);

            return retValue;
        }

        protected override void __Parse(byte[] data)
        {
            orientationAngle.Parse(data, 0, 0);
        }

        #endregion
    }
}
