/*
 * Post message that carries a count followed by display records, using class ID 92, the same ID as
 * OptimizeStreamingRequest. __GetBytes writes the count as a 32-bit integer, then each display's
 * Convert output back to back. __Parse reads the count and rebuilds that many displays in
 * sequence.
 */
using VeltaLio.Tools.Messages;
using System.Collections.Generic;
using System.Linq;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class OptimizeStreamingPost : BearerPostMessage
    {
        private readonly List<DisplayDeviceEx> displays;
        public OptimizeStreamingPost()
        {
            base.classID = 92;
            displays = new List<DisplayDeviceEx>();

        }

        public IEnumerable<DisplayDeviceEx> Displays
        {
            get{return displays;}
        }
        public void Add(DisplayDeviceEx display)
        {
            displays.Add(display);
        }

        protected override byte[] __GetBytes()
        {
            INT_32 displaysCount = new INT_32();
            displaysCount.Data = displays.Count;

            // The buffer size is the count field plus every display's DataLength. For example, two
            // displays of 40 and 60 bytes need the count's length plus 100.
            byte[] resp = new byte[displaysCount.DataLength + displays.Sum(d => d.DataLength)];
            int index = 0;
            System.Buffer.BlockCopy(displaysCount.Convert(), 0, resp, index, displaysCount.DataLength);
            index += displaysCount.DataLength;
            foreach (DisplayDeviceEx displayDevice in displays)
            {
                System.Buffer.BlockCopy(displayDevice.Convert(), 0, resp, index, displayDevice.DataLength);
                index += displayDevice.DataLength;
            }
            return resp;
        }

        protected override void __Parse(byte[] data)
        {
            // Clearing first makes parsing replace the list instead of appending to earlier
            // contents.
            displays.Clear();
            int index = 0;
            var displayCount = new INT_32();
            displayCount.Parse(data, 0);
            index += displayCount.DataLength;
            for(var i = 0; i < displayCount.Data; i++)
            {
                var display = new DisplayDeviceEx();
                display.Parse(data, index);
                // The next display starts right after this one, so the offset relies on DataLength
                // matching the bytes the parse just consumed.
                index += display.DataLength;
                displays.Add(display);
            }
        }
    }
}
