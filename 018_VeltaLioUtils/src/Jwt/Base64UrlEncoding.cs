using System;

using System.Text;

namespace VeltaLio.Utils.Jwt
{
    /// <summary>Helper methods for Base64 URL encoding.</summary>
    public static class Base64UrlEncoding
    {
        /// <summary>Encodes a byte span as Base64url string.</summary>
        /// <param name="input">The data to encode.</param>
        /// <returns>The Base64url encoded string.</returns>
        public static string Encode(byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Empty input gives an empty string, and Decode of an empty string gives an empty
            // array, so the round trip holds.
            if (input.Length == 0)
            {
                return string.Empty;
            }

            return ConvertToBase64Url(Convert.ToBase64String(input));
        }

        /// <summary>Decodes a Base64url string to raw bytes.</summary>
        /// <param name="input">The Base64url encoded input.</param>
        /// <returns>Decoded bytes.</returns>
        public static byte[] Decode(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (input.Length == 0)
            {
                return new byte[0];
            }

            try
            {
                return Convert.FromBase64String(ConvertToBase64(input));
            }
            catch (FormatException)
            {
                throw new FormatException($"The input string '{input}' is not a valid Base64Url encoded string.");
            }
        }

        /// <summary>Encodes a string as Base64url.</summary>
        /// <param name="input">The string to encode.</param>
        /// <returns>The Base64url encoded string.</returns>
        public static string EncodeJson(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            return Encode(Encoding.UTF8.GetBytes(input));
        }

        /// <summary>Decodes a Base64url string to a string.</summary>
        /// <param name="input">The Base64url encoded input.</param>
        /// <returns>Decoded string.</returns>
        public static string DecodeJson(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            var bytes = Decode(input);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Determines if the string is a valid Base64url string.</summary>
        /// <param name="input">The string to test.</param>
        /// <returns>True if the string is a valid Base64url string.</returns>
        public static bool IsValidBase64Url(string input)
        {
            // Null and empty count as valid, although Decode throws on null.
            if (string.IsNullOrEmpty(input))
            {
                return true;
            }

            try
            {
                Decode(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Safely attempts to decode a Base64url string.</summary>
        /// <param name="input">The Base64url encoded input.</param>
        /// <param name="result">The decoded result if successful.</param>
        /// <returns>True if decoding was successful.</returns>
        public static bool TryDecode(string input, out byte[] result)
        {
            result = null;

            if (input == null)
            {
                return false;
            }

            try
            {
                result = Decode(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Safely attempts to decode a Base64url string as JSON.</summary>
        /// <param name="input">The Base64url encoded input.</param>
        /// <param name="result">The decoded string result if successful.</param>
        /// <returns>True if decoding was successful.</returns>
        public static bool TryDecodeJson(string input, out string result)
        {
            result = null;

            if (TryDecode(input, out byte[] bytes))
            {
                try
                {
                    // GetString replaces invalid bytes rather than throwing, so this catch does
                    // not turn bad UTF-8 into false.
                    result = Encoding.UTF8.GetString(bytes);
                    return true;
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Base64url drops padding and swaps '+' and '/' for the URL-safe '-' and '_'.
        /// </summary>
        private static string ConvertToBase64Url(string base64)
        {
            // Remove padding and replace characters
            return base64.TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static string ConvertToBase64(string base64Url)
        {
            // Replace characters and add padding if needed
            var base64 = base64Url.Replace('-', '+').Replace('_', '/');

            // Add padding back
            int padding = (4 - base64.Length % 4) % 4;

            // Append padding
            if (padding > 0)
            {
                base64 += new string('=', padding);
            }

            return base64;
        }
    }
}
