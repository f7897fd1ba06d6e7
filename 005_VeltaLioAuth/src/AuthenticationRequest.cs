/*
 * Decodes an incoming tool message at construction and exposes it as a PinChallengeResponse.
 */
namespace VeltaLio.Auth
{
    public class AuthenticationRequest : AuthBase
    {
        public AuthenticationRequest(string objectClass, string encoding, byte[] request)
        {
            DeserializeMessage(objectClass, encoding, request);
        }

        public new PinChallengeResponse AuthMessage
        {
            get
            {
                // Null when the decoded class string was not a challenge response, because as
                // yields null on a type mismatch.
                return base.AuthMessage as PinChallengeResponse;
            }

            set
            {
                base.AuthMessage = value;
            }
        }
    }
}
