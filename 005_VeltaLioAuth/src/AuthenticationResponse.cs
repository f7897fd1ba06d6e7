/*
 * Outgoing reply carrying a result code and, when authentication is needed, the PIN challenge to
 * send.
 */
namespace VeltaLio.Auth
{
    public class AuthenticationResponse : AuthBase
    {
        public AuthenticationResponse()
        {
        }

        public AuthenticationResponse(AuthenticationResponseCode responseCode)
        {
            ResponseCode = responseCode;
        }

        public new PinChallengeRequest AuthMessage
        {
            get
            {
                // Reads return null when the stored message is not a PinChallengeRequest.
                return base.AuthMessage as PinChallengeRequest;
            }

            set
            {
                base.AuthMessage = value;
            }
        }

        public AuthenticationResponseCode ResponseCode
        {
            get;
            set;
        }
    }
}
