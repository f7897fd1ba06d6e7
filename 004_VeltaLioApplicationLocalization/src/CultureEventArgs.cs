/*
 * Event data pairing a culture with its string table; both values are set once by the constructor
 * and are read-only to callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VeltaLio.Application.Localization
{
    public class CultureEventArgs : EventArgs
    {
        public CultureEventArgs(CultureInfo culture, Dictionary<string, string> locale)
        {
            this.Culture = culture;
            this.Localization = locale;
        }

        public CultureInfo Culture { get; private set; }

        public Dictionary<string, string> Localization { get; private set; }
    }
}
