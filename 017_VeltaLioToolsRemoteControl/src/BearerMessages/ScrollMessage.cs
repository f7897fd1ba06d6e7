using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Custom message holding information regarding scroll message.
    /// Formatted for sending to app.
    /// </summary>
    /// <see cref="ApData"/>
    internal class ScrollMessage : ApData
    {
        /// <summary>
        /// Wire layout: direction byte, jump count, page-move byte.
        /// </summary>
        private readonly UINT_16 numberOfJumps;

        /// <summary>
        /// Constructor initializes scroll message to defaults.
        /// </summary>
        public ScrollMessage()
        {
            numberOfJumps = new UINT_16();
        }

        /// <summary>
        /// Direction of scrolling, either up or down.
        /// </summary>
        public ScrollDirection WheelDirection { get; set; }

        /// <see cref="ScrollRequest.NumberOfJumps"/>
        public UInt16 NumberOfJumps
        {
            get { return numberOfJumps.Data; }
            set { numberOfJumps.Data = value; }
        }

        /// <see cref="ScrollRequest.PageMove"/>
        public PageJump PageMove { get; set; }

        /// <see cref="ApData.Type"/>
        public override ApDataType Type => ApDataType.Relative;

        /// <see cref="ApData.DataLength"/>
        public override int DataLength => 1 + numberOfJumps.DataLength + 1;

        /// <see cref="ApData.Convert()"/>
        public override Byte[] Convert()
        {
            var bytes = new Byte[DataLength];

            int index = 0;
            // The direction and page move are each truncated to a single byte.
            bytes[index] = (byte)WheelDirection;
            index++;
            Buffer.BlockCopy(numberOfJumps.Convert(), 0, bytes, index, numberOfJumps.DataLength);
            index += numberOfJumps.DataLength;
            bytes[index] = (byte)PageMove;

            return bytes;
        }

        /// <see cref="ApData.__Parse()"/>
        protected override void __Parse(Byte[] data, Int32 startIndex, Int32 length)
        {
            int index = startIndex;
            // Reads from startIndex; the length argument is ignored, so callers must supply enough
            // bytes.
            WheelDirection = (ScrollDirection)data[index];
            index++;
            numberOfJumps.Parse(data, index, numberOfJumps.DataLength);
            index += numberOfJumps.DataLength;
            PageMove = (PageJump)data[index];
        }
    }
}
