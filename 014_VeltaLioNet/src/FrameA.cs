/*
 * Length-prefixed stream framing: a three-byte start marker, four-byte big-endian total length,
 * payload and end byte. Framer.Copy calls OnDeframe repeatedly to cut packets from its buffer;
 * FrameIt and DeframeIt handle single whole frames.
 */
namespace VeltaLio.Net
{
    using System;
    using System.Linq;
    using System.Net;

    public class FrameA : Framer
    {
        private const byte StartFlag = 0xBF;
        private const byte BDFlag = 0xBD;
        private const byte ADFlag = 0xAD;

        private const byte EndFlag = 0xEF;
        /// <summary>
        /// Per-frame overhead: three marker bytes, four length bytes and the end flag; the length
        /// field counts this overhead plus the payload.
        /// </summary>
        private const int TotalFlagLength = 8;

        public override byte[] FrameIt(byte[] data)
        {
            var index = 0;
            var output = new byte[TotalFlagLength + data.Length];

            output[index++] = StartFlag;
            output[index++] = ADFlag;
            output[index++] = BDFlag;

            // HostToNetworkOrder makes the length big-endian on any host. Example: a 3-byte
            // payload gives 11, written as 00 00 00 0B, with the end flag at index 10.
            var lengthBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length + TotalFlagLength));
            Buffer.BlockCopy(lengthBytes, 0, output, index, 4);
            index += 4;

            Buffer.BlockCopy(data, 0, output, index, data.Length);

            output[output.Length - 1] = EndFlag;

            return output;
        }

        public override bool DeframeIt(byte[] data, out byte[] deframedData)
        {
            deframedData = null;
            // Seven bytes cover the header; the length, rebuilt big-endian by hand below, must
            // include the overhead and fit within the array.
            if (data == null || data.Length < TotalFlagLength - 1)
            {
                return false;
            }

            if (data[0] == StartFlag && data[1] == ADFlag && data[2] == BDFlag)
            {
                var length = ((uint)data[3] << (3 * 8)) + ((uint)data[4] << (2 * 8)) + ((uint)data[5] << 8) + data[6];
                if (length < TotalFlagLength || length > data.Length)
                {
                    return false;
                }

                deframedData = new byte[(int)length - TotalFlagLength];
                Buffer.BlockCopy(data, 7, deframedData, 0, deframedData.Length);

                return true;
            }

            return false;
        }

        protected override bool OnDeframe(ArraySegment<byte> segment, out ArraySegment<byte>? packet, out ArraySegment<byte>? unprocessed)
        {
            if (segment.Count < TotalFlagLength - 1)
            {
                packet = null;
                unprocessed = segment;
                return false;
            }

            if (segment.ElementAt(0) != StartFlag || segment.ElementAt(1) != ADFlag || segment.ElementAt(2) != BDFlag)
            {
                throw new Exception("invalid frame!");
            }

            var length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(segment.Array, segment.Offset + 3));
            if (length < TotalFlagLength)
            {
                throw new Exception("invalid frame length!");
            }

            // A complete frame gives a packet viewing the same array without copying and leaves
            // any trailing bytes unprocessed; true, returned only when bytes remain, makes Copy
            // loop. Example: 20 bytes opening with an 11-byte frame give packet offset 7 count 3
            // and unprocessed offset 11 count 9.
            if (segment.Count >= length)
            {
                if (segment.ElementAt(length - 1) != EndFlag)
                {
                    throw new Exception("invalid frame!");
                }

                packet = new ArraySegment<byte>(segment.Array, segment.Offset + 7, length - TotalFlagLength);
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
