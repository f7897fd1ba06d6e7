/*
 * Defines a request/response pair, both using class ID 79, for fetching a keyboard layout mapping.
 * The request body is one Unicode string naming the layout. The response is built from its request
 * and carries one Unicode string exposed as KeyLayoutJson. Each body is just that string's Convert
 * output and is parsed back the same way.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class GetKeyboardLayoutMappingRequest : BearerRequestMessage
    {
        STRING_UNICODE _keyLayout = new STRING_UNICODE();

        public GetKeyboardLayoutMappingRequest()
        {
            this.classID = 79;
        }

        public string KeyLayout { get => _keyLayout.Data; set => _keyLayout.Data = value; }
        protected override byte[] __GetBytes()
        {
            return _keyLayout.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            _keyLayout.Parse(data);
        }
    }
    public class GetKeyboardLayoutMappingResponse : BearerResponseMessage
    {
        STRING_UNICODE _keyLayout = new STRING_UNICODE();

        public GetKeyboardLayoutMappingResponse(GetKeyboardLayoutMappingRequest req) : base(req)
        {
            // Uses the same class ID as the request, so both messages share one identifier.
            this.classID = 79;
        }
        public string KeyLayoutJson { get => _keyLayout.Data; set => _keyLayout.Data = value; }
        protected override byte[] GetBearerResponseMsgBytes()
        {
            return this._keyLayout.Convert();
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            this._keyLayout.Parse(data);
        }
    }
}
