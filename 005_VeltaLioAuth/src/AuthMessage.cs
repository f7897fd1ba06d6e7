/*
 * Base for authentication messages; each carries a class reference string fixed at construction.
 */
namespace VeltaLio.Auth
{
    public abstract class AuthMessage
    {
        public AuthMessage(string classRef)
        {
            MessageClassRef = classRef;
        }

        public string MessageClassRef
        {
            get;
        }
    }
}
