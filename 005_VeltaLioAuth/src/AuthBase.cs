/*
 * Pairs one authentication message with the encoding that turns it into bytes and back.
 * DeserializeMessage takes the encoding from a name and the message type from a class string.
 * SerializeMessage writes AuthMessage with whatever encoding is current at that moment.
 */
using VeltaLio.Diagnostics.Device;

namespace VeltaLio.Auth
{
    public abstract class AuthBase
    {
        public AuthBase()
        {
            // Objects that are built in code rather than deserialized still get a JSON encoding
            // for SerializeMessage.
            MessageEncoding = AuthMessageEncoding.Create("text/json");
        }

        public AuthMessage AuthMessage
        {
            get;
            set;
        }

        public AuthMessageEncoding MessageEncoding
        {
            get;
            set;
        }

        public void DeserializeMessage(string payloadClass, string encoding, byte[] payload)
        {
            // The encoding is replaced before the switch runs. An unrecognised class string still
            // changes MessageEncoding but leaves AuthMessage as it was.
            MessageEncoding = AuthMessageEncoding.Create(encoding);
            switch (payloadClass)
            {
                case "VeltaLio.Auth/PinChallengeRequest":
                    AuthMessage = MessageEncoding?.Deserialize<PinChallengeRequest>(payload);
                    break;

                case "VeltaLio.Auth/PinChallengeResponse":
                    AuthMessage = MessageEncoding?.Deserialize<PinChallengeResponse>(payload);
                    break;

                default:
                    break;
            }
        }

        public byte[] SerializeMessage()
        {
            return MessageEncoding.Serialize(AuthMessage);
        }
    }
}
