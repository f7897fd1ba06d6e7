/*
 * Packs an image-drawing message as a BearerPostMessage with class ID 52. It carries four DOUBLE
 * coordinates, one encoding byte and an image string. __GetBytes sizes the buffer from the fields'
 * DataLength values and writes x1, y1, x2, y2, then the encoding byte, then the string. __Parse
 * reads the same sequence from offset 0. Unlike the other whiteboard messages, it has no color
 * block and no display id.
 */
using VeltaLio.Diagnostics;
using VeltaLio.Tools;
using VeltaLio.Tools.Messages;
using VeltaLio.Configuration;
using VeltaLio.Tools.RemoteControl;
using System;
using System.Collections.Generic;
using System.Text;
using VeltaLio.Serialization;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class WhiteBoardDrawImagePost : BearerPostMessage
    {
        public WhiteBoardDrawImagePost()
            : base()
        {
            // Overwrites whatever class ID the base constructor set.
            this.classID = 52;
        }

        private WhiteBoardCoordinates coordinates = new WhiteBoardCoordinates();

        public WhiteBoardCoordinates Coordinates
        {
            get { return coordinates; }
            set { coordinates = value; }
        }

        private UINT_8 drawImageType = new UINT_8();

        public ImgEncoding DrawImageType
        {
            // The cast from byte to ImgEncoding does no range check. A byte with no matching
            // ImgEncoding member comes back as an unnamed enum value, and the setter truncates the
            // value to a byte.
            get { return (ImgEncoding)drawImageType.Data; }
            set { drawImageType.Data = (byte)value; }
        }

        /// <summary>
        /// Only this field varies in length. Its DataLength decides how large rawData becomes and
        /// how much of the buffer the image occupies.
        /// </summary>
        private STRING_UNICODE rawImageData = new STRING_UNICODE();

        public string ImageBase64
        {
            get { return rawImageData.Data; }
            set
            { rawImageData.Data = value; }
        }



        protected override byte[] __GetBytes()
        {
            // The coordinate lengths can be added in any order, but the encoding byte and image
            // length must stay in the sum, or the copies below overrun rawData.
            byte[] rawData = new byte[coordinates.x1.DataLength +
                coordinates.x2.DataLength +

                coordinates.y1.DataLength +
                coordinates.y2.DataLength +
                drawImageType.DataLength +
                rawImageData.DataLength];
            int offset = 0;
            // Coordinates are written as x1, y1, x2, y2. __Parse depends on this exact order.
            coordinates.x1.Convert().CopyTo(rawData, offset);
            offset += coordinates.x1.DataLength;

            coordinates.y1.Convert().CopyTo(rawData, offset);
            offset += coordinates.y1.DataLength;

            coordinates.x2.Convert().CopyTo(rawData, offset);
            offset += coordinates.x2.DataLength;

            coordinates.y2.Convert().CopyTo(rawData, offset);
            offset += coordinates.y2.DataLength;

            drawImageType.Convert().CopyTo(rawData, offset);
            offset += drawImageType.DataLength;

            // The image string fills the tail of the buffer after the fixed-size fields, starting
            // at four DOUBLE lengths plus one UINT_8 length.
            rawImageData.Convert().CopyTo(rawData, offset);
            offset += rawImageData.DataLength;
            return rawData;
        }

        /// <summary>
        /// Mirrors __GetBytes field by field. The image string is read last, starting right after
        /// the encoding byte.
        /// </summary>
        protected override void __Parse(byte[] data)
        {
            int offset = 0;
            coordinates.x1.Parse(data, offset, coordinates.x1.DataLength);
            offset += coordinates.x1.DataLength;
            coordinates.y1.Parse(data, offset, coordinates.y1.DataLength);
            offset += coordinates.y1.DataLength;
            coordinates.x2.Parse(data, offset, coordinates.x2.DataLength);
            offset += coordinates.x2.DataLength;
            coordinates.y2.Parse(data, offset, coordinates.y2.DataLength);
            offset += coordinates.y2.DataLength;

            drawImageType.Parse(data, offset, drawImageType.DataLength);
            offset += drawImageType.DataLength;
            rawImageData.Parse(data, offset, rawImageData.DataLength);
            offset += rawImageData.DataLength;
        }
    }
}
