/*
 * Same layout as FrameA but with its own two magic bytes after the 0xBF start: seven header bytes,
 * payload, then 0xEF, with the big-endian length at bytes 3 to 6 counting the whole frame.
 */
namespace VeltaLio.Net
{
    using System;
    using System.Linq;
    using System.Net;
    using VeltaLio.Diagnostics;

    public class FrameB : Framer
    {
        private const byte BeginFlag = 0xBF;
        private const byte MagicNumHigh = 0x2C; // 44
        private const byte MagicNumLow = 0xDA; // 218
        private const byte EndFlag = 0xEF;

        public FrameB()
        {
        }

        public override byte[] FrameIt(byte[] data)
        {
            // Eight bytes of overhead: seven of header and one end flag. Example: a 10-byte
            // payload gives 18, stored as 00 00 00 12 at bytes 3 to 6, end flag at index 17.
            var length = data.Length + 8;

            var buffer = new byte[length];
            var lenBuffer = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(length));

            buffer[0] = BeginFlag;
            buffer[1] = MagicNumHigh;
            buffer[2] = MagicNumLow;
            Buffer.BlockCopy(lenBuffer, 0, buffer, 3, lenBuffer.Length);
            Buffer.BlockCopy(data, 0, buffer, 7, data.Length);
            buffer[length - 1] = EndFlag;

            return buffer;
        }

        public override bool DeframeIt(byte[] data, out byte[] deframedData)
        {
            deframedData = null;

            // Fewer than seven bytes cannot hold the header; a length below eight or larger than
            // the array also returns false instead of throwing.
            if (data == null || data.Length < 7)
            {
                return false;
            }

            if (data[0] == BeginFlag && data[1] == MagicNumHigh && data[2] == MagicNumLow)
            {
                var length = ((uint)data[3] << (3 * 8)) + ((uint)data[4] << (2 * 8)) + ((uint)data[5] << 8) + data[6];
                if (length < 8 || length > data.Length)
                {
                    return false;
                }

                deframedData = new byte[(int)length - 8];
                Buffer.BlockCopy(data, 7, deframedData, 0, deframedData.Length);

                return true;
            }

            return false;
        }

        protected override bool OnDeframe(ArraySegment<byte> segment, out ArraySegment<byte>? packet, out ArraySegment<byte>? unprocessed)
        {
            // A short segment is kept whole as unprocessed, so Copy prepends it to the next chunk.
            if (segment.Count < 7)
            {
                packet = null;
                unprocessed = segment;
                return false;
            }

            // Markers or length that do not match throw; Framer.Copy logs the exception and
            // rethrows it.
            if (segment.ElementAt(0) != BeginFlag || segment.ElementAt(1) != MagicNumHigh || segment.ElementAt(2) != MagicNumLow)
            {
                throw new Exception("invalid frame!");
            }

            var length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(segment.Array, segment.Offset + 3));
            if (length < 8)
            {
                throw new Exception("invalid frame length!");
            }

            // With the whole frame present, the packet covers bytes 7 to length-2 of the segment
            // in place, and the method returns true only if another frame's bytes follow.
            if (segment.Count >= length)
            {
                if (segment.ElementAt(length - 1) != EndFlag)
                {
                    throw new Exception("invalid frame!");
                }

                packet = new ArraySegment<byte>(segment.Array, segment.Offset + 7, length - 8);
                unprocessed = segment.Count > length ? new ArraySegment<byte>(segment.Array, segment.Offset + length, segment.Count - length) : (ArraySegment<byte>?)null;

                return unprocessed?.Count > 0;
            }
            else
            {
                packet = null;
                unprocessed = segment;
                return false;
            }
        }
    }
}
