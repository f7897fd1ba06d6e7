/*
 * Serializes an image message as a BearerPostMessage with class ID 50. It carries coordinates,
 * ARGB color, a shape code, an image-type code and a display id. The image itself is not part of
 * this message. __GetBytes sums the fields' DataLength values to size the buffer and writes the
 * fields in a fixed order with a running offset. __Parse reads them back in that order from offset
 * 0. The trailing constant classes list byte codes for the shape and image-type fields.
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
    public class WhiteBoardImagePost : BearerPostMessage
    {
        public WhiteBoardImagePost()
            : base()
        {
            // Replaces any class ID set by the base constructor. 50 is distinct from the other
            // message classes shown.
            this.classID = 50;
        }

        private WhiteBoardCoordinates coordinates = new WhiteBoardCoordinates();

        public WhiteBoardCoordinates Coordinates
        {
            get { return coordinates; }
            set { coordinates = value; }
        }

        private WhiteBoardColor color = new WhiteBoardColor();

        public WhiteBoardColor WhiteBoardColor
        {
            get { return color; }
            set { color = value; }
        }


        private UINT_8 shape = new UINT_8();

        public UINT_8 Shape
        {
            get { return shape; }
            set { shape = value; }
        }

        private UINT_8 imagetype = new UINT_8();

        /// <summary>
        /// Returns the live UINT_8 wrapper. Values written into it are what __GetBytes copies out.
        /// </summary>
        public UINT_8 ImageType
        {
            get { return imagetype; }
            set { imagetype = value; }
        }

        private INT_32 displayId = new INT_32();


        /// <summary>
        /// Exposed as an int backed by the INT_32 wrapper's Data, so the wrapper object itself is
        /// never replaced.
        /// </summary>
        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            // The buffer holds exactly these eleven fields. A new field must be added both here
            // and in the copy sequence, or CopyTo overruns.
            byte[] rawData = new byte[coordinates.x1.DataLength +
                coordinates.x2.DataLength +

                coordinates.y1.DataLength +
                coordinates.y2.DataLength +

                color.A.DataLength +
                color.R.DataLength +
                color.G.DataLength +
                color.B.DataLength +

                shape.DataLength +
                imagetype.DataLength +
                displayId.DataLength];
            // Each CopyTo lands at the running offset, which then advances by that field's
            // DataLength.
            int offset = 0;
            // Coordinates are written as x1, y1, x2, y2, and __Parse reads that same order.
            coordinates.x1.Convert().CopyTo(rawData, offset);
            offset += coordinates.x1.DataLength;

            coordinates.y1.Convert().CopyTo(rawData, offset);
            offset += coordinates.y1.DataLength;

            coordinates.x2.Convert().CopyTo(rawData, offset);
            offset += coordinates.x2.DataLength;

            coordinates.y2.Convert().CopyTo(rawData, offset);
            offset += coordinates.y2.DataLength;

            color.A.Convert().CopyTo(rawData, offset);
            offset += color.A.DataLength;

            color.R.Convert().CopyTo(rawData, offset);
            offset += color.R.DataLength;

            color.G.Convert().CopyTo(rawData, offset);
            offset += color.G.DataLength;

            color.B.Convert().CopyTo(rawData, offset);
            offset += color.B.DataLength;

            shape.Convert().CopyTo(rawData, offset);
            offset += shape.DataLength;

            // The image-type byte comes right after the shape byte. The two codes are told apart
            // only by position.
            imagetype.Convert().CopyTo(rawData, offset);
            offset += imagetype.DataLength;

            // The display id is the last field, so the offset ends at rawData.Length.
            displayId.Convert().CopyTo(rawData, offset);
            offset += displayId.DataLength;

            return rawData;
        }

        /// <summary>
        /// Walks the fields from offset 0 in the order __GetBytes uses. Any bytes after the display
        /// id are not read.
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


            color.A.Parse(data, offset, color.A.DataLength);
            offset += color.A.DataLength;
            color.R.Parse(data, offset, color.R.DataLength);
            offset += color.R.DataLength;
            color.G.Parse(data, offset, color.G.DataLength);
            offset += color.G.DataLength;
            color.B.Parse(data, offset, color.B.DataLength);
            offset += color.B.DataLength;


            shape.Parse(data, offset, shape.DataLength);
            offset += shape.DataLength;
            // The image-type byte is read after the shape byte, as it was written.
            imagetype.Parse(data, offset, imagetype.DataLength);
            offset += imagetype.DataLength;

            displayId.Parse(data, offset, displayId.DataLength);
            offset += displayId.DataLength;

        }
    }


    /// <summary>
    /// Shape codes 0 to 2, with 0 as None.
    /// </summary>
    public class WhiteBoardImageShape
    {
        public const byte None = 0;
        public const byte Image = 1;
        public const byte Picture = 2;

    }

    /// <summary>
    /// Image-type codes: 0 is None and 1 is Arrow.
    /// </summary>
    public class WhiteBoardImageType
    {
        public const byte None = 0;
        public const byte Arrow = 1;

    }
}
