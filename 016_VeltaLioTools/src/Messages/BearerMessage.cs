using System;
using System.Collections.Generic;
using System.Threading;

namespace VeltaLio.Tools.Messages
{
    /// <summary>
    /// A message a tool exchanges with its peer over the bearer link.
    ///
    /// Frame layout:
    ///   UINT_16 SequenceNumber (big-endian; a response carries its request's number)
    ///   byte    BearerMsgType
    ///   byte    class id
    ///   body    written by the subclass
    /// </summary>
    public abstract class BearerMessage
    {
        public const int HeaderLength = 4;

        private static int lastSequenceNumber;

        /// <summary>
        /// The message classes assign it from byte, int, uint and short constants; only the low
        /// byte travels in the frame.
        /// </summary>
        protected long classID;

        /// <summary>
        /// Fields of a body made of plain values, in wire order.
        /// </summary>
        protected List<ApData> simpleParameters = new List<ApData>();

        protected BearerMessage()
        {
            SequenceNumber = (ushort)Interlocked.Increment(ref lastSequenceNumber);
        }

        public byte ClassID
        {
            get { return (byte)classID; }
        }

        public ushort SequenceNumber { get; protected set; }

        public abstract BearerMsgType MessageType { get; }

        protected abstract byte[] __GetBytes();

        /// <summary>
        /// Receives the body only, never null (an empty body is an empty array).
        /// </summary>
        protected abstract void __Parse(byte[] data);

        /// <summary>
        /// The whole frame: header, then the body.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] body = __GetBytes() ?? new byte[0];
            byte[] frame = new byte[HeaderLength + body.Length];
            new UINT_16 { Data = SequenceNumber }.Convert().CopyTo(frame, 0);
            frame[2] = (byte)MessageType;
            frame[3] = ClassID;
            body.CopyTo(frame, HeaderLength);
            return frame;
        }

        /// <summary>
        /// Takes the whole frame: reads the header and hands the body to the subclass.
        /// </summary>
        public void Parse(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (data.Length < HeaderLength)
                throw new ArgumentException("A bearer frame has at least " + HeaderLength + " bytes", nameof(data));

            var sequenceNumber = new UINT_16();
            sequenceNumber.Parse(data, 0);
            SequenceNumber = sequenceNumber.Data;
            classID = data[3];

            byte[] body = new byte[data.Length - HeaderLength];
            Buffer.BlockCopy(data, HeaderLength, body, 0, body.Length);
            __Parse(body);
        }

        protected byte[] __SerializeSimpleParameterList()
        {
            return MessageUtil.Serialize(simpleParameters);
        }

        protected void __ParseIntoSimpleParameterList(byte[] data, int startIndex)
        {
            MessageUtil.ParseIntoParametersList(simpleParameters, data, startIndex);
        }

        public override string ToString()
        {
            return GetType().Name + " [" + MessageType + ", class " + ClassID + ", seq " + SequenceNumber + "]";
        }
    }

    public abstract class BearerRequestMessage : BearerMessage
    {
        public override BearerMsgType MessageType
        {
            get { return BearerMsgType.REQUEST; }
        }
    }

    public abstract class BearerPostMessage : BearerMessage
    {
        public override BearerMsgType MessageType
        {
            get { return BearerMsgType.POST; }
        }
    }

    /// <summary>
    /// Answers a request: it takes the request's class id and sequence number. The request may
    /// be null when the response is decoded from a frame, which then supplies both.
    /// </summary>
    public abstract class BearerResponseMessage : BearerMessage
    {
        protected BearerResponseMessage(BearerRequestMessage req)
        {
            if (req != null)
            {
                classID = req.ClassID;
                SequenceNumber = req.SequenceNumber;
            }
        }

        public override BearerMsgType MessageType
        {
            get { return BearerMsgType.RESPONSE; }
        }

        protected abstract byte[] GetBearerResponseMsgBytes();

        protected abstract void ParseBearerResponseMsg(byte[] data);

        protected sealed override byte[] __GetBytes()
        {
            return GetBearerResponseMsgBytes();
        }

        protected sealed override void __Parse(byte[] data)
        {
            ParseBearerResponseMsg(data);
        }
    }
}
