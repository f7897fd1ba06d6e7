/*
 * Formatting helpers used for logging values: hex dumps of byte arrays, separator-joined object
 * lists, and a guard that turns a null sequence into an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VeltaLio
{
    public static class ArrayExtensions
    {
        public static string ToHexString(this byte[] value)
        {
            if (value == null)
                return "NULL";

            // BitConverter.ToString gives "01-AB", which becomes "0x[01 AB]" here; an empty array
            // gives "0x[]".
            return "0x[" + BitConverter.ToString(value).Replace('-', ' ') + "]";
        }

        public static string ToString(this object[] value, char separator)
        {
            if (value == null)
                return "NULL";

            StringBuilder sb = new StringBuilder();
            foreach (var item in value)
            {
                if (item is byte[])
                {
                    sb.Append(((byte[])item).ToHexString() + separator.ToString() + " ");
                }
                else
                {
                    sb.Append((item == null ? "NULL" : Convert.ToString(item)) + separator.ToString() + " ");
                }
            }
            // Each item is followed by the separator and a space, so the trailing pair is trimmed;
            // for example {1, null} with ',' gives "1, NULL". TrimEnd also strips any separators
            // or spaces that end the last item itself.
            return sb.ToString().TrimEnd(new char[] { separator, ' ' });
        }
        public static IEnumerable<T> AsSafeEnumerable<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
