/*
 * Carries an alert as a bearer post: one byte each for alert type, alert code and metadata type,
 * followed by raw metadata bytes of any length.
 */
using VeltaLio.Tools.Messages;
using System;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class AlertPost : BearerPostMessage
    {
        public AlertType AlertType
        {
            get { return (AlertType)alertType.Data; }
            set { alertType.Data = (byte)value; }
        }

        public AlertCode AlertCode
        {
            get { return (AlertCode)alertCode.Data; }
            set { alertCode.Data = (byte)value; }
        }

        public MetaData MetaDataType
        {
            get { return (MetaData)metaData.Data; }
            set { metaData.Data = (byte)value; }
        }

        public byte[] MetaData
        {
            get { return data.Data; }
            set { data.Data = value; }
        }

        readonly UINT_8 alertType = new UINT_8();
        readonly UINT_8 alertCode = new UINT_8();
        readonly UINT_8 metaData = new UINT_8();
        readonly ARRAY_RAWBYTE data = new ARRAY_RAWBYTE();

        public AlertPost()
            : base()
        {
            classID = (byte)Common.BearerMessageId.Alert;
        }

        protected override byte[] __GetBytes()
        {
            // Three header bytes plus the metadata, so 5 bytes of metadata give an 8-byte payload.
            byte[] hdr = new byte[data.DataLength + 3];

            int index = 0;
            hdr[index++] = (byte)this.AlertType;
            hdr[index++] = (byte)this.AlertCode;
            hdr[index++] = (byte)this.MetaDataType;
            Buffer.BlockCopy(data.Convert(), 0, hdr, index, data.DataLength);
            return hdr;
        }

        /// <summary>
        /// The parameter shadows the metadata field, which is reached through this.data. Fewer than
        /// three bytes throws IndexOutOfRangeException; everything after the third byte becomes
        /// metadata.
        /// </summary>
        protected override void __Parse(byte[] data)
        {
            int index = 0;

            this.AlertType = (AlertType)data[index++];
            this.AlertCode = (AlertCode)data[index++];
            this.MetaDataType = (MetaData)data[index++];
            this.data.Parse(data, index, data.Length - 3);
        }
    }
}
