/*
 * Defines the compression command messages: a request with a compression type and a Unicode path,
 * an extended request that puts a level field in front of that same layout, an abort request keyed
 * by a session ID string, and the responses to each. Each request writes its fields in a fixed
 * order in __GetBytes and reads them back in the same order in __Parse, so the two methods must
 * change together. Responses reuse the shared status-and-message prefix of
 * FileManagerCommandResponse and add only their own body after it.
 */
using System;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    #region CompressionRequest
    /// <summary>
    /// Body layout is the compression type field followed directly by the path string.
    /// </summary>
    public class CompressionRequest : BearerRequestMessage
    {
        UINT_8 compressionType = new UINT_8();
        STRING_UNICODE path = new STRING_UNICODE();

        public CompressionRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.COMPRESSION;
        }

        /// <summary>
        /// The stored byte is turned into its decimal text and parsed back as the enum. A numeric
        /// string parses even when no member has that value, so an unknown byte comes back as an
        /// unnamed enum value instead of throwing. Example: byte 2 becomes "2" and then
        /// (CompressionTypeEnum)2.
        /// </summary>
        public CompressionTypeEnum Type
        {
            get
            {
                return (CompressionTypeEnum)Enum.Parse(typeof(CompressionTypeEnum),
                    this.compressionType.Data.ToString(), true);
            }

            set
            {
                this.compressionType.Data = (byte)value;
            }
        }

        public string Path
        {
            get
            {
                return this.path.Data;
            }
            set
            {
                this.path.Data = value;
            }
        }

        protected override byte[] __GetBytes()
        {
            // The buffer is sized from both fields' DataLength, and the path is copied at an
            // offset equal to the type's length, so the type always comes first.
            byte[] data = new byte[this.compressionType.DataLength + this.path.DataLength];

            System.Buffer.BlockCopy(this.compressionType.Convert(), 0, data, 0,
                this.compressionType.DataLength);

            System.Buffer.BlockCopy(
                this.path.Convert(), 
                0,
                data,
                this.compressionType.DataLength,
                this.path.DataLength);

            return data;

        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            // The path offset uses compressionType.DataLength as it stands after the type is
            // parsed, so the type must be parsed first.
            this.compressionType.Parse(data, 0, 0);
            this.path.Parse(data, this.compressionType.DataLength, data.Length);
        }
    }
    #endregion

    #region CompressionResponse
    /// <summary>
    /// Has no body of its own: the null from __GetBearerResponseMsgBytes is treated by the shared
    /// builder as zero extra bytes, so only the status and message go on the wire.
    /// </summary>
    public class CompressionResponse : FileManagerCommandResponse
    {

        public CompressionResponse(CompressionRequest request)
            : base(request)
        {
            this.classID = (byte)FileManagerClassID.COMPRESSION;
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            return null;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {

        }
    }
    #endregion

    #region CompressionAbortRequest
    /// <summary>
    /// The encoded session ID is the entire body; __GetBytes returns the converted string as it is.
    /// </summary>
    public class CompressionAbortRequest : BearerRequestMessage
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();

        public CompressionAbortRequest()
            : base()
        {
            this.classID = (byte)FileManagerClassID.COMPRESSION_ABORT;
        }

        public string SessionID
        {
            get
            {
                return this.sessionID.Data;
            }

            set
            {
                this.sessionID.Data = value;
            }
        }

        protected override byte[] __GetBytes()
        {
            return this.sessionID.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.sessionID.Parse(data, 0, 0);
        }
    }
    #endregion

    #region CompressionAbortResponse
    public class CompressionAbortResponse : FileManagerCommandResponse
    {
        STRING_UNICODE sessionID = new STRING_UNICODE();
        /// <summary>
        /// When built from a request, the session ID is copied so the reply echoes it. The message
        /// processor passes null, and then the ID is filled only by parsing.
        /// </summary>
        public CompressionAbortResponse(CompressionAbortRequest req)
            : base(req)
        {
            this.classID = (byte)FileManagerClassID.COMPRESSION_ABORT;

            if (req != null)
            {
                this.sessionID.Data = req.SessionID;
            }
        }

        public string SessionID
        {
            get
            {
                return this.sessionID.Data;
            }
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
            return this.sessionID.Convert();
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            // startIndex points just past the shared status byte and message text, which
            // FileManagerCommandResponse parses before calling this method.
            this.sessionID.Parse(data, startIndex, 0);
        }
    }
    #endregion

    #region CompressionExRequest
    /// <summary>
    /// Wire layout is the level field followed by the complete CompressionRequest body, so the base
    /// encoder and decoder are reused unchanged on the tail.
    /// </summary>
    public class CompressionExRequest : CompressionRequest
    {
        UINT_8 compressionLevel = new UINT_8();

        public CompressionExRequest()
            : base()
        {
            // The base constructor runs first and sets its own class ID, which this assignment
            // replaces.
            this.classID = (byte)FileManagerClassID.COMPRESSION_EX;
        }

        public CompressionLevelEnum Level
        {
            get
            {
                return (CompressionLevelEnum)Enum.ToObject(typeof(CompressionLevelEnum), this.compressionLevel.Data);
            }

            set
            {
                this.compressionLevel.Data = (System.Byte)value;
            }
        }

        protected override byte[] __GetBytes()
        {
            // The base bytes are built first so the buffer can be sized for the level field plus
            // the tail.
            byte[] tmp = base.__GetBytes();
            byte[] data = new byte[this.compressionLevel.DataLength + tmp.Length];

            System.Buffer.BlockCopy(this.compressionLevel.Convert(), 0, data, 0,
                this.compressionLevel.DataLength);

            System.Buffer.BlockCopy(tmp, 0, data, this.compressionLevel.DataLength, tmp.Length);

            return data;
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            this.compressionLevel.Parse(data, 0, 0);
            int length;
            // Everything past the level field goes to the base parser, and a buffer no longer than
            // the level field yields an empty tail. Example: 9 bytes of data with a level length
            // of 1 give a tail of 8 bytes copied from offset 1.
            if (data.Length <= this.compressionLevel.DataLength)
                length = 0;
            else
                length = data.Length - this.compressionLevel.DataLength;
            byte[] parserFrom = new byte[length];
            System.Buffer.BlockCopy(data, this.compressionLevel.DataLength, parserFrom, 0, length);

            // The tail is copied to index 0 of its own array because the base parser reads the
            // type field at offset 0.
            base.__Parse(parserFrom);
        }
    }
    #endregion

    #region CompressionExResponse
    /// <summary>
    /// Inherits the empty body of CompressionResponse; only the class ID differs, replaced after
    /// the base constructor sets its own.
    /// </summary>
    public class CompressionExResponse : CompressionResponse
    {
        public CompressionExResponse(CompressionExRequest request)
            : base(request)
        {
            this.classID = (byte)FileManagerClassID.COMPRESSION_EX;            
        }
    }
    #endregion
}
