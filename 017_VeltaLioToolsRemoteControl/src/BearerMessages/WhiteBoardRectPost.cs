/*
 * Serializes a point, line or rectangle message as a BearerPostMessage with class ID 48. It
 * carries coordinates, ARGB color, a shape code, stroke width, fill type and a display id.
 * __GetBytes sizes the buffer from the sum of the fields' DataLength values and copies them in a
 * fixed order with a running offset. __Parse reads them back in that order from offset 0. The
 * field set matches WhiteBoardCirclePost's without the radius and the two angles.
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
    public class WhiteBoardRectPost : BearerPostMessage
    {
        public WhiteBoardRectPost()
            : base()
        {
            // Runs after the base constructor, so 48 replaces any class ID set there.
            this.classID = 48;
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

        /// <summary>
        /// Stroke width is one UINT_8, written right after the shape code.
        /// </summary>
        private UINT_8 strokewidth = new UINT_8();

        public UINT_8 StrokeWidth
        {
            get { return strokewidth; }
            set { strokewidth = value; }
        }

        /// <summary>
        /// Returns the live wrapper. Codes written to it, such as the WhiteBoardRectFillType
        /// values, are what __GetBytes serializes.
        /// </summary>
        private UINT_8 fillType = new UINT_8();

        public UINT_8 FillType
        {
            get { return fillType; }
            set { fillType = value; }
        }

        private INT_32 displayId = new INT_32();

        /// <summary>
        /// The display id is exposed as an int through the INT_32 wrapper's Data. The wrapper
        /// itself stays owned by the message.
        /// </summary>
        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            // Twelve field lengths are summed here. A field added to the copy sequence must be
            // added here too, or CopyTo overruns.
            byte[] rawData = new byte[coordinates.x1.DataLength +
                coordinates.x2.DataLength +

                coordinates.y1.DataLength +
                coordinates.y2.DataLength +

                color.A.DataLength +
                color.R.DataLength +
                color.G.DataLength +
                color.B.DataLength +

                shape.DataLength +
                strokewidth.DataLength +
                fillType.DataLength +
                displayId.DataLength];
            // Each field lands at the running offset, which then grows by that field's DataLength.
            int offset = 0;
            // Coordinates are written x1, y1, x2, y2, and __Parse reads that exact order.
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

            // After the color block, the offset is four DOUBLE lengths plus four UINT_8 lengths,
            // where the shape byte begins.
            shape.Convert().CopyTo(rawData, offset);
            offset += shape.DataLength;

            strokewidth.Convert().CopyTo(rawData, offset);
            offset += strokewidth.DataLength;

            fillType.Convert().CopyTo(rawData, offset);
            offset += fillType.DataLength;

            // The last field written, so the offset ends at rawData.Length.
            displayId.Convert().CopyTo(rawData, offset);
            offset += displayId.DataLength;

            return rawData;
        }

        /// <summary>
        /// Reads in the same order __GetBytes writes, starting at offset 0. Bytes after the display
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
            strokewidth.Parse(data, offset, strokewidth.DataLength);
            offset += strokewidth.DataLength;
            fillType.Parse(data, offset, fillType.DataLength);
            offset += fillType.DataLength;
            // The display id is read last, matching its write position.
            displayId.Parse(data, offset, displayId.DataLength);
            offset += displayId.DataLength;
        }
    }


    /// <summary>
    /// Shape codes 0 to 3, with 0 as None.
    /// </summary>
    public class WhiteBoardRectShape
    {
        public const byte None = 0;
        public const byte Point = 1;
        public const byte Line = 2;
        public const byte Rect = 3;

    }

    /// <summary>
    /// The same four values as WhiteBoardCircleFillType. Fill_And_Stroke, 3, equals Stroke | Fill.
    /// </summary>
    public class WhiteBoardRectFillType
    {
        public const byte None = 0;
        public const byte Stroke = 1;
        public const byte Fill = 2;
        public const byte Fill_And_Stroke = 3;

    }
}
