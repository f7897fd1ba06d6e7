/*
 * Carries a WebRTC signaling payload as a single Unicode string that makes up the whole body. The
 * string wrapper is a public field, so callers set WebRTCSignalBody.Data directly.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class WebRTCSignalPost : BearerPostMessage
    {        
        public STRING_UNICODE WebRTCSignalBody = new STRING_UNICODE();
        public WebRTCSignalPost() : 
            base()
        {
            classID = 0x64;
        }
        protected override byte[] __GetBytes()
        {
            // The buffer is sized from DataLength. CopyTo throws if Convert returns more bytes
            // than that.
            Byte[] bytes = new byte[WebRTCSignalBody.DataLength];
            WebRTCSignalBody.Convert().CopyTo(bytes, 0);
            return bytes;
        }

        protected override void __Parse(byte[] data)
        {
            // Unlike the other string parses here, this passes the full array length. A null body
            // throws at data.Length.
            WebRTCSignalBody.Parse(data, 0, data.Length);
        }
    }
}
