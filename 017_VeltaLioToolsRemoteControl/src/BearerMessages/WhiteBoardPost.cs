/*
 * Serializes a basic whiteboard message as a BearerPostMessage with class ID 45, and defines the
 * types the other whiteboard messages share. The message carries coordinates, ARGB color, a shape
 * code, a size, a line type and a display id. __GetBytes allocates the sum of the fields'
 * DataLength values and copies the fields in order with a running offset, and __Parse reads that
 * order back. WhiteBoardCoordinates holds four DOUBLE values, WhiteBoardColor four UINT_8
 * channels, and the last two classes are byte codes.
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
    public class WhiteBoardPost : BearerPostMessage
    {
        public WhiteBoardPost()
            : base()
        {
            // Set after base() runs, so 45 is the class ID this message carries.
            this.classID = 45;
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
        /// Size travels as a single UINT_8, between the shape and line-type codes.
        /// </summary>
        private UINT_8 size = new UINT_8();

        public UINT_8 Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Exposes the UINT_8 wrapper directly. Codes written into it are copied out by __GetBytes.
        /// </summary>
        private UINT_8 lineType = new UINT_8();

        public UINT_8 LineType
        {
            get { return lineType; }
            set { lineType = value; }
        }

        private INT_32 displayId = new INT_32();


        /// <summary>
        /// A plain-int view of the INT_32 wrapper. Callers change the value through Data, not the
        /// wrapper itself.
        /// </summary>
        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            // The total is the sum of all twelve field lengths. Any field added to the copy
            // sequence must be counted here, or CopyTo overruns rawData.
            byte[] rawData = new byte[coordinates.x1.DataLength +
                coordinates.x2.DataLength +

                coordinates.y1.DataLength +
                coordinates.y2.DataLength +

                color.A.DataLength +
                color.R.DataLength +
                color.G.DataLength +
                color.B.DataLength +

                shape.DataLength +
                size.DataLength +
                lineType.DataLength +
                displayId.DataLength];
            // The running offset advances by each field's DataLength. After the color block it
            // equals four DOUBLE lengths plus four UINT_8 lengths.
            int offset = 0;
            // Coordinates are written x1, y1, x2, y2, unlike the order of the size sum, and
            // __Parse reads them in this written order.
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

            size.Convert().CopyTo(rawData, offset);
            offset += size.DataLength;

            // The line-type byte directly precedes the display id, matching the parse order.
            lineType.Convert().CopyTo(rawData, offset);
            offset += lineType.DataLength;

            displayId.Convert().CopyTo(rawData, offset);
            offset += displayId.DataLength;

            return rawData;
        }

        /// <summary>
        /// Reads from offset 0 in the same sequence __GetBytes writes. Reordering one method
        /// without the other shifts every later field.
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
            size.Parse(data, offset, size.DataLength);
            offset += size.DataLength;
            lineType.Parse(data, offset, lineType.DataLength);
            offset += lineType.DataLength;

            // The display id is read last, where __GetBytes placed it.
            displayId.Parse(data, offset, displayId.DataLength);
            offset += displayId.DataLength;
        }
    }


    /// <summary>
    /// Coordinate block used by all six message classes here. Each one serializes it as x1, y1, x2,
    /// y2.
    /// </summary>
    public class WhiteBoardCoordinates
    {
        /// <summary>
        /// The fields are public and created with the object, so callers set values directly on
        /// these DOUBLE wrappers.
        /// </summary>
        public DOUBLE x1 = new DOUBLE();
        public DOUBLE y1 = new DOUBLE();

        public DOUBLE x2 = new DOUBLE();
        public DOUBLE y2 = new DOUBLE();

        public WhiteBoardCoordinates()
        {

        }
    }
    /// <summary>
    /// The color block used by every message class here except WhiteBoardDrawImagePost. It is
    /// serialized A, R, G, B, one UINT_8 per channel.
    /// </summary>
    public class WhiteBoardColor
    {
        public UINT_8 A = new UINT_8();
        public UINT_8 R = new UINT_8();
        public UINT_8 G = new UINT_8();
        public UINT_8 B = new UINT_8();

        public WhiteBoardColor()
        {

        }
    }
    /// <summary>
    /// Shape codes 0 to 2, with 0 as None.
    /// </summary>
    public class WhiteBoardShape
    {
        public const byte None = 0;
        public const byte Circle = 1;
        public const byte Rectange = 2;
    }
    /// <summary>
    /// Line-type codes: 0 is None and 1 is Solid.
    /// </summary>
    public class LineType
    {
        public const byte None = 0;
        public const byte Solid = 1;
    }
}
