/*
 * Serializes a freehand-drawing message as a BearerPostMessage with class ID 49. The message holds
 * coordinates, ARGB color, a shape code, a width, a freehand-type code and a display id.
 * __GetBytes allocates the sum of all fields' DataLength values, then copies each field in turn
 * with a running offset. __Parse reads the same fields back in the same order. The trailing
 * constant classes hold byte codes, including 1 to 3 for Start, Move and Stop.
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
    public class WhiteBoardFreeHandPost : BearerPostMessage
    {
        public WhiteBoardFreeHandPost()
            : base()
        {
            // Set after base() runs, so this value is the one the message carries.
            this.classID = 49;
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

        private UINT_8 shapewidth = new UINT_8();

        /// <summary>
        /// The width shares the UINT_8 type with the shape and freehand-type codes, so it holds one
        /// unsigned byte value.
        /// </summary>
        public UINT_8 ShapeWidth
        {
            get { return shapewidth; }
            set { shapewidth = value; }
        }

        private UINT_8 freehandtype = new UINT_8();

        /// <summary>
        /// Returns the wrapper itself. Setting its data changes the type code written by __GetBytes
        /// without assigning the property.
        /// </summary>
        public UINT_8 FreeHandType
        {
            get { return freehandtype; }
            set { freehandtype = value; }
        }

        private INT_32 displayId = new INT_32();

        /// <summary>
        /// The only property that exposes a plain int. The INT_32 wrapper stays owned by this
        /// message.
        /// </summary>
        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            // Every field copied below must appear in this sum, otherwise the last CopyTo overruns
            // rawData.
            byte[] rawData = new byte[coordinates.x1.DataLength +
                coordinates.x2.DataLength +

                coordinates.y1.DataLength +
                coordinates.y2.DataLength +

                color.A.DataLength +
                color.R.DataLength +
                color.G.DataLength +
                color.B.DataLength +

                shape.DataLength +
                shapewidth.DataLength +
                freehandtype.DataLength +
                displayId.DataLength];
            // The offset grows by each field's DataLength after its copy. After the color block it
            // equals four DOUBLE lengths plus four UINT_8 lengths.
            int offset = 0;
            // Coordinates are written x1, y1, x2, y2, differing from the order in the size sum.
            // The parse side follows this written order.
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

            // The three UINT_8 fields go out as shape, width, freehand type, and __Parse must read
            // them in that order.
            shape.Convert().CopyTo(rawData, offset);
            offset += shape.DataLength;

            shapewidth.Convert().CopyTo(rawData, offset);
            offset += shapewidth.DataLength;

            freehandtype.Convert().CopyTo(rawData, offset);
            offset += freehandtype.DataLength;

            // The display id closes the buffer, so the final offset equals rawData.Length.
            displayId.Convert().CopyTo(rawData, offset);
            offset += displayId.DataLength;

            return rawData;
        }

        /// <summary>
        /// Reads in the exact order __GetBytes writes, starting at offset 0. Reordering either
        /// method alone makes every later field read from the wrong bytes.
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


            // Color starts at four DOUBLE lengths, read as A, R, G, B.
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
            shapewidth.Parse(data, offset, shapewidth.DataLength);
            offset += shapewidth.DataLength;
            freehandtype.Parse(data, offset, freehandtype.DataLength);
            offset += freehandtype.DataLength;
            // Read last, from the same position where __GetBytes wrote it.
            displayId.Parse(data, offset, displayId.DataLength);
            offset += displayId.DataLength;
        }
    }


    /// <summary>
    /// Shape codes: 0 is None and 1 is FreeHand.
    /// </summary>
    public class WhiteBoardFreeHandShape
    {
        public const byte None = 0;
        public const byte FreeHand = 1;

    }

    /// <summary>
    /// Step codes 0 to 3, with 0 as None.
    /// </summary>
    public class WhiteBoardFreeHandType
    {
        public const byte None = 0;
        public const byte Start = 1;
        public const byte Move = 2;
        public const byte Stop = 3;

    }
}
