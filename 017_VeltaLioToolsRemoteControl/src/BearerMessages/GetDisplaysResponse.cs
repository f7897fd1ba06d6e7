/*
 * Response to GetDisplaysRequest holding a list of DisplayDevice entries. The payload is a signed
 * 32-bit count followed by the entries' serialized bytes, laid out consecutively. Add fills the
 * list before sending. Parsing clears it and reads count entries, advancing by each entry's
 * DataLength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class GetDisplaysResponse : BearerResponseMessage
    {
        private readonly List<DisplayDevice> displays;

        public GetDisplaysResponse(GetDisplaysRequest req)
            : base(req)
        {
            // The response sets class ID 74 explicitly, the same value the request uses.
            classID = 74;
            displays = new List<DisplayDevice>();
        }

        public IEnumerable<DisplayDevice> Displays => displays;

        public void Add(DisplayDevice display)
        {
            displays.Add(display);
        }

        #region implementation

        protected override byte[] GetBearerResponseMsgBytes()
        {
            var count = new INT_32() {Data = displays.Count};
            // The buffer size is count.DataLength plus the sum of all display lengths. With no
            // displays, the payload is just the count field holding zero.
            var ret = new byte[count.DataLength + displays.Sum(d => d.DataLength)];
            var index = 0;
            Buffer.BlockCopy(count.Convert(), 0, ret, index, count.DataLength);
            index += count.DataLength;
            foreach (var d in displays)
            {
                Buffer.BlockCopy(d.Convert(), 0, ret, index, d.DataLength);
                index += d.DataLength;
            }

            return ret;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // Clearing first keeps a second parse from appending duplicate displays.
            displays.Clear();
            var startIndex = 0;

            var count = new INT_32();
            count.Parse(data, 0);
            startIndex += count.DataLength;
            // A zero or negative count produces an empty list, because the loop never runs.
            for (var i = 0; i < count.Data; i++)
            {
                var display = new DisplayDevice();
                display.Parse(data, startIndex);
                startIndex += display.DataLength;
                displays.Add(display);
            }
        }

        #endregion
    }
}
