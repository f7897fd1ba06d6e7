/*
 * Settable holder pairing a locale name with its string table.
 */
using System.Collections.Generic;

namespace VeltaLio.Application.Localization
{
    public class LocaleJson
    {
        public string Locale { get; set; }
        public Dictionary<string, string> Strings { get; set; }
    }
}
