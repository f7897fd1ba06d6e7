/*
 * Mutable value type for one display mode, giving size, rotation, colour depth and refresh rate,
 * as used by the display settings service.
 */
using System;
using System.Globalization;

namespace VeltaLio.Device.Sys
{
    public struct DisplayResolution
    {
        public ushort Index { get; set; }

        public uint Width { get; set; }

        public uint Height { get; set; }

        public DeviceOrientation Orientation { get; set; }

        public uint BitCount { get; set; }

        public uint Frequency { get; set; }

        public override string ToString()
        {
            // Orientation prints as its integer and numbers follow the current culture, so a mode
            // prints like "1920 by 1080, 1, 32 Bit, 60 Hertz".
            return string.Format(CultureInfo.CurrentCulture, "{0} by {1}, {2}, {3} Bit, {4} Hertz",
                                 this.Width, this.Height, (int)this.Orientation, this.BitCount, this.Frequency);
        }
    }
}
