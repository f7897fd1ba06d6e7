/*
 * Turns a drawing message into a flat byte buffer and back, as a BearerPostMessage with class ID
 * 47. The message holds coordinates, ARGB color, shape, stroke width, fill type, radius, two
 * angles and a display id. __GetBytes sizes the buffer from the sum of every field's DataLength,
 * then copies the fields in a fixed sequence while advancing one running offset. __Parse walks the
 * same sequence from offset 0, so the two methods must list the fields in the same order. The two
 * constant classes at the end hold byte codes with 0 as None.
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
    public class WhiteBoardCirclePost : BearerPostMessage
    {
        public WhiteBoardCirclePost()
            : base()
        {
            // This runs after the base constructor, so it replaces any class ID set there. 47 is
            // not used by the other message classes here (45, 48, 49, 50, 52).
            this.classID = 47;
        }

        /// <summary>
        /// Created up front, so serialization finds a coordinate block by default. Assigning null
        /// through Coordinates would make __GetBytes and __Parse throw NullReferenceException on
        /// first access.
        /// </summary>
        private WhiteBoardCoordinates coordinates = new WhiteBoardCoordinates();

        public WhiteBoardCoordinates Coordinates
        {
            // Returns the live wrapper. Changing x1..y2 on the returned object changes what this
            // message serializes next.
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

        /// <summary>
        /// Exposes the UINT_8 wrapper itself, not its byte, so callers write the value into the
        /// wrapper that __GetBytes reads.
        /// </summary>
        public UINT_8 Shape
        {
            get { return shape; }
            set { shape = value; }
        }

        private UINT_8 strokewidth = new UINT_8();

        public UINT_8 StrokeWidth
        {
            get { return strokewidth; }
            set { strokewidth = value; }
        }

        private UINT_8 fillType = new UINT_8();

        public UINT_8 FillType
        {
            get { return fillType; }
            set { fillType = value; }
        }

        private UINT_8 radius = new UINT_8();

        /// <summary>
        /// Radius is carried in the same UINT_8 type as the shape and fill codes, while the
        /// coordinates and both angles use DOUBLE.
        /// </summary>
        public UINT_8 Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        private DOUBLE startangle = new DOUBLE();

        public DOUBLE StartAngle
        {
            get { return startangle; }
            set { startangle = value; }
        }

        private DOUBLE sweepangle = new DOUBLE();

        public DOUBLE SweepAngle
        {
            get { return sweepangle; }
            set { sweepangle = value; }
        }

        private INT_32 displayId = new INT_32();
        /// <summary>
        /// Unlike the other fields, DisplayId is a plain int that reads and writes the INT_32
        /// wrapper's Data. Callers can change the value but cannot replace the wrapper.
        /// </summary>
        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            // The sum's order doesn't matter, but any field added to the copy sequence below must
            // also be added here. Otherwise CopyTo runs past the end of rawData.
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
                radius.DataLength +
                startangle.DataLength +
                sweepangle.DataLength +
                displayId.DataLength];
            // Each field is copied at the current offset, then the offset moves on by that field's
            // DataLength. After the four coordinates it equals four DOUBLE lengths.
            int offset = 0;
            // Coordinates go out as x1, y1, x2, y2, not in the x1, x2, y1, y2 order used in the
            // size sum. __Parse must read them in this written order.
            coordinates.x1.Convert().CopyTo(rawData, offset);
            offset += coordinates.x1.DataLength;

            coordinates.y1.Convert().CopyTo(rawData, offset);
            offset += coordinates.y1.DataLength;

            coordinates.x2.Convert().CopyTo(rawData, offset);
            offset += coordinates.x2.DataLength;

            coordinates.y2.Convert().CopyTo(rawData, offset);
            offset += coordinates.y2.DataLength;

            // The color block follows the coordinates, in A, R, G, B order.
            color.A.Convert().CopyTo(rawData, offset);
            offset += color.A.DataLength;

            color.R.Convert().CopyTo(rawData, offset);
            offset += color.R.DataLength;

            color.G.Convert().CopyTo(rawData, offset);
            offset += color.G.DataLength;

            color.B.Convert().CopyTo(rawData, offset);
            offset += color.B.DataLength;

            // Next come the four UINT_8 fields, then the two DOUBLE angles, and the display id
            // last.
            shape.Convert().CopyTo(rawData, offset);
            offset += shape.DataLength;

            strokewidth.Convert().CopyTo(rawData, offset);
            offset += strokewidth.DataLength;

            fillType.Convert().CopyTo(rawData, offset);
            offset += fillType.DataLength;

            radius.Convert().CopyTo(rawData, offset);
            offset += radius.DataLength;

            startangle.Convert().CopyTo(rawData, offset);
            offset += startangle.DataLength;

            sweepangle.Convert().CopyTo(rawData, offset);
            offset += sweepangle.DataLength;

            displayId.Convert().CopyTo(rawData, offset);
            offset += displayId.DataLength;

            // The final offset now equals rawData.Length, so every byte has been written.
            return rawData;
        }

        /// <summary>
        /// Reads from offset 0 in exactly the order __GetBytes writes, each field taking its own
        /// DataLength. Bytes past the display id are not read.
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


            // The offset here is four DOUBLE lengths, where __GetBytes placed the alpha byte.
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
            radius.Parse(data, offset, radius.DataLength);
            offset += radius.DataLength;
            // The two angles sit after the four UINT_8 fields, matching their write position.
            startangle.Parse(data, offset, startangle.DataLength);
            offset += startangle.DataLength;
            sweepangle.Parse(data, offset, sweepangle.DataLength);
            offset += sweepangle.DataLength;

            // The display id is the last field read, as it is the last written.
            displayId.Parse(data, offset, displayId.DataLength);
            offset += displayId.DataLength;
        }
    }

    /// <summary>
    /// Byte codes 0 to 3, with 0 as None.
    /// </summary>
    public class WhiteBoardCircleShape
    {
        public const byte None = 0;
        public const byte Oval = 1;
        public const byte Circle = 2;
        public const byte Arc = 3;

    }

    /// <summary>
    /// Fill codes. Fill_And_Stroke is 3, which equals Stroke | Fill (1 | 2).
    /// </summary>
    public class WhiteBoardCircleFillType
    {
        public const byte None = 0;
        public const byte Stroke = 1;
        public const byte Fill = 2;
        public const byte Fill_And_Stroke = 3;

    }
}
