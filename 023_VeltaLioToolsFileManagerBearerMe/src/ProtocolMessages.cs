/*
 * Carries the challenge-based authentication handshake. The plain request holds a client challenge
 * string. Its response holds a challenge response followed by a server challenge, each parsed as
 * 16 ASCII characters at a fixed offset. The 1.1 variant sends an empty request, and its response
 * reuses the base encoder and parser for the two challenges. It then appends an authentication
 * methods string after them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using VeltaLio.Diagnostics;
using VeltaLio.Tools.Helper;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.Parser;
using VeltaLio.Tools.Encryption;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    #region ProtocolMessage Request
    public class AuthenticateRequest : BearerRequestMessage
    {
        public STRING_ASCII clientChallenge = new STRING_ASCII();
        public AuthenticateRequest()
        {
            this.classID = (byte)FileManagerClassID.AUTHENTICATION;
        }

        protected override byte[] __GetBytes()
        {
            return this.clientChallenge.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            // 16 characters string
            this.clientChallenge.Parse(data, 0, 16);
        }
    }
    #endregion

    #region ProtocolMessage Response

    public class AuthenticateResponse : BearerResponseMessage
    {
        public STRING_ASCII challengeResponse = new STRING_ASCII();
        public STRING_ASCII serverChallenge = new STRING_ASCII();

        public AuthenticateResponse(AuthenticateRequest authenticate_request)
            :base(authenticate_request)
        {
            this.classID = (byte)FileManagerClassID.AUTHENTICATION;
        }
        protected override byte[] GetBearerResponseMsgBytes()
        {
            byte[] response = new byte[this.challengeResponse.DataLength +
                this.serverChallenge.DataLength];
            int index = 0;
            // The server challenge is copied at the challenge response's DataLength, so the two
            // strings sit back to back with no separator.
            this.challengeResponse.Convert().CopyTo(response, 0);
            index += this.challengeResponse.DataLength;
            this.serverChallenge.Convert().CopyTo(response, index);

            return response;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // These offsets are fixed at 0 and 16 and are not taken from DataLength, so the server
            // challenge starts at byte 16 whatever the first string's encoded length is.
            this.challengeResponse.Parse(data, 0, 16);
            this.serverChallenge.Parse(data, 16, 16);
        }
    }

    public class Authenticate1_1Request : BearerRequestMessage
    {
        public Authenticate1_1Request()
        {
            this.classID = (byte)FileManagerClassID.AUTHENTICATION1_1;
        }

        protected override byte[] __GetBytes()
        {
            return null;
        }

        protected override void __Parse(byte[] data)
        {
        }
    }   

    public class Authenticate1_1Response : AuthenticateResponse
    {
        public STRING_ASCII authenticationMethods = new STRING_ASCII();

        public Authenticate1_1Response(Authenticate1_1Request request)
            :base(null)
        {
            this.classID = (byte)FileManagerClassID.AUTHENTICATION1_1;
        }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            // The base bytes hold both challenges, and the methods string is appended right after
            // them.
            byte[] tmp = base.GetBearerResponseMsgBytes();
            byte[] response = new byte[tmp.Length + this.authenticationMethods.DataLength];

            System.Buffer.BlockCopy(tmp, 0, response, 0, tmp.Length); 

            this.authenticationMethods.Convert().CopyTo(response, tmp.Length);
            
            return response;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            base.ParseBearerResponseMsg(data);

            // Example: if both challenges have a DataLength of 16 after the base parse, the
            // methods string starts at offset 32 and is read against the full buffer length.
            this.authenticationMethods.Parse(data, this.challengeResponse.DataLength + this.serverChallenge.DataLength, data.Length);
        }
    }
    #endregion
}
