/*
 * Holds one display's identifier, name and list of supported resolutions, and serializes them as
 * one block laid out as id, then name, then resolutions. Convert and __Parse walk the three parts
 * in the same order and advance a running index by each part's DataLength. The byte layout
 * therefore depends on that order matching in both methods.
 */
using VeltaLio.Tools.Messages;
using System.Collections.Generic;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DisplayDeviceEx : ApData
    {
       
        private readonly INT_32 deviceId;
        private readonly STRING_UNICODE deviceName;
        private readonly SupportedResolutions resolutions;

        public DisplayDeviceEx()
        {
            deviceId = new INT_32();
            deviceName = new STRING_UNICODE();
            resolutions = new SupportedResolutions();
        }

        public int Id
        {
            get { return deviceId.Data; }
            set { deviceId.Data = value; }
        }

        public string Name
        {
            get { return deviceName.Data; }
            set { deviceName.Data = value; }
        }

        public void AddResolution(ScreenResolution screenResolution)
        {
            resolutions.Add(screenResolution);
        }

        public IEnumerable<ScreenResolution> Resolutions
        {
            get { return resolutions; }
        }
        public override ApDataType Type
        {
            get
            {
                return ApDataType.DisplayDeviceEx;
            }
        }

        public override int DataLength
        {
            get
            {
                // The total is the sum of the three parts, so it changes as resolutions are added
                // or the name changes. Convert sizes its output buffer from this value.
                return deviceId.DataLength + deviceName.DataLength +  resolutions.DataLength;
            }
        }

        public override byte[] Convert()
        {
            var resp = new byte[DataLength];
            var index = 0;
            // Each part is copied at the running offset. The resolutions block goes last, so no
            // index update follows it.
            System.Buffer.BlockCopy(deviceId.Convert(), 0, resp, index, deviceId.DataLength);
            index += deviceId.DataLength;
            System.Buffer.BlockCopy(deviceName.Convert(), 0, resp, index, deviceName.DataLength);
            index += deviceName.DataLength;
            System.Buffer.BlockCopy(resolutions.Convert(), 0, resp, index, resolutions.DataLength);
            return resp;
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            var index = startIndex;
            // Reads start at startIndex in the same order Convert writes. Each step moves past the
            // part just read.
            deviceId.Parse(data, index);
            index += deviceId.DataLength;
            deviceName.Parse(data, index);
            index += deviceName.DataLength;
            resolutions.Parse(data, index);

        }



    }

}
