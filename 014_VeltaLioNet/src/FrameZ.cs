/*
 * Header-only framing with no trailer: a two-byte preamble, a version byte, a serialization byte
 * and a four-byte big-endian length of the whole frame, then the payload. FrameIt builds one
 * frame, DeframeIt reads one from an array, and OnDeframe serves Framer.Copy's stream loop.
 */
namespace VeltaLio.Net
{
    using System;
    using System.Linq;
    using System.Net;

    public class FrameZ : Framer
    {
        private static readonly byte[] PREAMBLE = new byte[] { (byte)'G', (byte)'R' };
        private const int VERSION = 1;
        private const int JSON_SERIALIZATION = 1;
        /// <summary>
        /// Eight bytes: preamble at 0-1, version at 2, serialization at 3, length at 4-7.
        /// </summary>
        private const int HEADER_LENGTH = 2 + sizeof(int) + 1 + 1;

        public override byte[] FrameIt(byte[] data)
        {
            var buffer = new byte[HEADER_LENGTH + data.Length];

            Buffer.BlockCopy(PREAMBLE, 0, buffer, 0, PREAMBLE.Length);

            buffer[2] = VERSION;
            buffer[3] = JSON_SERIALIZATION;

            // The length written is the full buffer size. Example: a 5-byte payload makes 13 bytes
            // with 00 00 00 0D at bytes 4 to 7.
            var lenBuffer = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(buffer.Length));

            Buffer.BlockCopy(lenBuffer, 0, buffer, 4, lenBuffer.Length);
            Buffer.BlockCopy(data, 0, buffer, HEADER_LENGTH, data.Length);

            return buffer;
        }

        public override bool DeframeIt(byte[] data, out byte[] deframedData)
        {
            deframedData = null;

            if (data == null || data.Length < HEADER_LENGTH)
            {
                return false;
            }

            if (data[0] == PREAMBLE[0] && data[1] == PREAMBLE[1])
            {
                var length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 4));
                // A declared length past the array returns false as incomplete, while one no
                // greater than the header throws, so an empty-payload frame is refused here; bytes
                // past the length are ignored.
                if (length > data.Length)
                {
                    return false;
                }

                if (length <= HEADER_LENGTH)
                {
                    throw new Exception("invalid frame length!");
                }

                deframedData = new byte[length - HEADER_LENGTH];
                Buffer.BlockCopy(data, HEADER_LENGTH, deframedData, 0, deframedData.Length);

                return true;
            }

            return false;
        }

        protected override bool OnDeframe(ArraySegment<byte> segment, out ArraySegment<byte>? packet, out ArraySegment<byte>? unprocessed)
        {
            if (segment.Count < HEADER_LENGTH)
            {
                packet = null;
                unprocessed = segment;
                return false;
            }

            if (segment.ElementAt(0) != PREAMBLE[0] || segment.ElementAt(1) != PREAMBLE[1])
            {
                throw new Exception("invalid frame!");
            }

            var length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(segment.Array, segment.Offset + 4));
            // Unlike DeframeIt, a length equal to the header passes and gives an empty packet,
            // which Copy does not raise; version and serialization bytes are not checked.
            if (length < HEADER_LENGTH)
            {
                throw new Exception("invalid frame length!");
            }

            if (segment.Count >= length)
            {
                packet = new ArraySegment<byte>(segment.Array, segment.Offset + HEADER_LENGTH, length - HEADER_LENGTH);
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
