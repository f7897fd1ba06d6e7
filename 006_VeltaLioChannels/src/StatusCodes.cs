/*
 * Reads 32-bit status values: bit 15 flags an error, and the low 16 bits without that flag give
 * the code, while OK and Found match only on their full 32-bit values.
 */
using System.Security.Cryptography;
using VeltaLio.Diagnostics;
using VeltaLio.Net;
using VeltaLio.Security;
using System.Security.Cryptography.X509Certificates;

namespace VeltaLio.Channels
{
    public static class StatusCodes
    {
        public const uint OK = 0x400400C8;
        public const uint Found = 0x4004012E;
        const uint ERROR_MASK = 1 << 15;

        public static bool IsOk(int statusCode)
        {
            return IsOk((uint)statusCode);
        }

        public static bool IsOk(uint statusCode)
        {
            return statusCode == OK;
        }
        public static bool IsError(int statusCode)
        {
            return IsError((uint)statusCode);
        }

        public static bool IsError(uint statusCode)
        {
            // The mask is 0x8000, so only bit 15 decides; OK (0x400400C8) has it clear and is not
            // an error.
            return (ushort)(statusCode & ERROR_MASK) == ERROR_MASK; 
        }

        public static bool IsRedirect(int statusCode)
        {
            return IsRedirect((uint)statusCode);
        }

        public static bool IsRedirect(uint statusCode)
        {
            return statusCode == Found;
        }

        public static ushort GetCode(int statusCode)
        {
            return GetCode((uint)statusCode);
        }

        public static ushort GetCode(uint statusCode)
        {
            // For OK, clearing bit 15 leaves 0x400400C8 and the ushort cast keeps 0x00C8 (200);
            // Found gives 0x012E (302).
            return (ushort)(statusCode & ~ERROR_MASK);
        }
    }
}
