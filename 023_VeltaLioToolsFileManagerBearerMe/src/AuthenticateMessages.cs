/*
 * Defines two generations of authentication exchange as fixed-size binary messages. The plain
 * request has no payload, and its response is a single status byte. The 1_1 request packs a
 * 20-byte identity and a 20-byte challenge into 40 bytes, and its response repeats both and adds
 * one status byte at offset 40. Each response is built from its request and takes the same message
 * ID, and every serializer writes its fields at the same fixed offsets its parser reads.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VeltaLio.Tools.FileManager.BearerMessages

{

    public class AuthenticateRequest:VeltaLio.Tools.Messages.BearerRequestMessage

    {

        public AuthenticateRequest()

        {

            classID=(short)BearerMessageID.AUTHENTICATE;

        }

        protected override System.Byte[] __GetBytes()

        {

            // Returning null means this request carries no payload of its own, and __Parse
            // correspondingly reads nothing.
            return null;

        }

        protected override void __Parse(System.Byte[] data)

        {

        }

    }

    public class AuthenticateResponse:VeltaLio.Tools.Messages.BearerResponseMessage

    {

        public UINT_8 ResponseCode= new UINT_8();

        /// <summary>
        /// The request is handed to the base constructor, and the response reuses the request's
        /// AUTHENTICATE ID rather than having a separate one.
        /// </summary>
        public AuthenticateResponse(AuthenticateRequest req):base(req)
        {
            classID=(short)BearerMessageID.AUTHENTICATE;
        }

        protected override System.Byte[] GetBearerResponseMsgBytes()

        {

            // One byte is enough because the only field is the UINT_8 ResponseCode, which
            // ParseBearerResponseMsg reads back from offset 0.
            System.Byte[] result= new System.Byte[1];

            ResponseCode.Convert().CopyTo(result,0);

            return result;                

        }

        protected override void ParseBearerResponseMsg(System.Byte[] data)

        {

            ResponseCode.Parse(data,0,1);

        }

    }

    /// <summary>
    /// Byte constants sized for the one-byte ResponseCode field; the 1_1 exchange has its own set,
    /// which adds DENIED.
    /// </summary>
    public class AuthenticateResponseCode

    {

        public const byte ACCEPTED=0;

        public const byte REJECTED=1;

    }

    public class Authenticate1_1Request:VeltaLio.Tools.Messages.BearerRequestMessage

    {

        public ARRAY_BYTE aIdentity= new ARRAY_BYTE();

        public ARRAY_BYTE aChallenge= new ARRAY_BYTE();

        public Authenticate1_1Request()

        {

            classID=(short)BearerMessageID.AUTHENTICATE1_1;

        }

        protected override System.Byte[] __GetBytes()

        {

            // Layout is identity in bytes 0–19 and challenge in bytes 20–39, matching the offsets
            // __Parse reads, so each array has to convert to exactly 20 bytes to fill its half.
            System.Byte[] result= new System.Byte[40];

            aIdentity.Convert().CopyTo(result,0);

            aChallenge.Convert().CopyTo(result,20);

            return result;

        }

        protected override void __Parse(System.Byte[] data)

        {

            aIdentity.Parse(data,0,20);

            aChallenge.Parse(data,20,20);

        }

    }

    public class Authenticate1_1Response:VeltaLio.Tools.Messages.BearerResponseMessage

    {

        public ARRAY_BYTE aIdentity= new ARRAY_BYTE();

        public ARRAY_BYTE aChallenge= new ARRAY_BYTE();

        public UINT_8 ResponseCode= new UINT_8();

        public Authenticate1_1Response(Authenticate1_1Request req):base(req)
        {
            classID=(short)BearerMessageID.AUTHENTICATE1_1;
        }

        protected override System.Byte[] GetBearerResponseMsgBytes()

        {

            // Uses the same 40-byte identity and challenge layout as the request, then the
            // response code at byte 40, giving 41 bytes in all.
            System.Byte[] result= new System.Byte[41];

            aIdentity.Convert().CopyTo(result,0);

            aChallenge.Convert().CopyTo(result,20);

            ResponseCode.Convert().CopyTo(result,40);

            return result;

        }

        protected override void ParseBearerResponseMsg(System.Byte[] data)

        {

            aIdentity.Parse(data,0,20);

            aChallenge.Parse(data,20,20);

            ResponseCode.Parse(data,40,1);

        }

    }

    public class Authenticate1_1ResponseCode

    {

        public const byte ACCEPTED=0;

        public const byte REJECTED=1;

        public const byte DENIED=2;

    }

}
