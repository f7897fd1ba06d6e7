using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// One encoded frame of a streamed display. Body: frame ID and display ID (four bytes each),
    /// the encoding byte, width and height (four bytes each), then the image as a length-prefixed
    /// byte array.
    /// </summary>
    public class ImageFramePost : BearerPostMessage
    {
        private readonly INT_32 frameId = new INT_32();
        private readonly INT_32 displayId = new INT_32();
        private readonly UINT_8 encoding = new UINT_8();
        private readonly INT_32 width = new INT_32();
        private readonly INT_32 height = new INT_32();
        private readonly ARRAY_RAWBYTE image = new ARRAY_RAWBYTE();

        public ImageFramePost()
        {
            classID = (byte)RemoteControlClassID.IMAGE_FRAME;
            simpleParameters.Add(frameId);
            simpleParameters.Add(displayId);
            simpleParameters.Add(encoding);
            simpleParameters.Add(width);
            simpleParameters.Add(height);
            simpleParameters.Add(image);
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

        public ImgEncoding Encoding
        {
            get { return (ImgEncoding)encoding.Data; }
            set { encoding.Data = (byte)value; }
        }

        public int Width
        {
            get { return width.Data; }
            set { width.Data = value; }
        }

        public int Height
        {
            get { return height.Data; }
            set { height.Data = value; }
        }

        /// <summary>
        /// The encoded image; null when there is none.
        /// </summary>
        public byte[] Image
        {
            get { return image.Data; }
            set { image.Data = value; }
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
