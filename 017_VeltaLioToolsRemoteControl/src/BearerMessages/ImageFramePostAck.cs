using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// The console's acknowledgement of an ImageFramePost. Body: frame ID and display ID, four
    /// bytes each.
    /// </summary>
    public class ImageFramePostAck : BearerPostMessage
    {
        private readonly INT_32 frameId = new INT_32();
        private readonly INT_32 displayId = new INT_32();

        public ImageFramePostAck()
        {
            classID = (byte)RemoteControlClassID.IMAGE_FRAME_ACK;
            simpleParameters.Add(frameId);
            simpleParameters.Add(displayId);
        }

        public int FrameId
        {
            get { return frameId.Data; }
            set { frameId.Data = value; }
        }

        public int DisplayId
        {
            get { return displayId.Data; }
            set { displayId.Data = value; }
        }

        protected override byte[] __GetBytes()
        {
            return __SerializeSimpleParameterList();
        }

        protected override void __Parse(byte[] data)
        {
            __ParseIntoSimpleParameterList(data, 0);
        }
    }
}
