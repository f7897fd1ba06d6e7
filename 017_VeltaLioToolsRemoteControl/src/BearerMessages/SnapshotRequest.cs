using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Snapshot messages are sent from helper to client to get the snapshot
    /// of the device screen. They can be sent in before the helper starts streaming
    /// to get the first snapshot of the screen, or can be sent during streaming
    /// to refresh the screen image.
    /// </summary>
    /// <see cref="BearerRequestMessage"/>
    /// <see cref="UINT_8"/>
    public class SnapshotRequest : BearerRequestMessage
    {
        private INT_32 displayId;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SnapshotRequest()
        {
            classID = (byte)BearerClasses.Snapshot;
            displayId = new INT_32();
        }

        /// <summary>
        /// The level of snapshot quality required.
        /// </summary>
        public byte Level
        {
            get;
            set;
        }

        /// <summary>
        /// The level of stretching required.
        /// </summary>
        public byte StretchLevel
        {
            get;
            set;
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


        /// <see cref="BearerRequestMessage.__GetBytes()"/>
        protected override byte[] __GetBytes()
        {
            // Layout: level byte, stretch byte, then the display id; with a 4-byte id the payload
            // is 6 bytes.
            var bytes = new Byte[2 + displayId.DataLength];
            int index = 0;
            bytes[index] = this.Level;
            index += 1;
            bytes[index] = this.StretchLevel;
            index += 1;
            Buffer.BlockCopy(displayId.Convert(), 0, bytes, index, displayId.DataLength);
            return bytes;
        }

        /// <see cref="BearerRequestMessage.__Parse"/>
        protected override void __Parse(byte[] data)
        {
            // Level and stretch are required; the display id is read only when the payload has
            // room for it.
            int index = 0;
            this.Level = data[index];
            index += 1;
            this.StretchLevel = data[index];
            index += 1;
            if (data.Length >= index + displayId.DataLength)
            {
                displayId.Parse(data, index);
            }
        }
    }
}
