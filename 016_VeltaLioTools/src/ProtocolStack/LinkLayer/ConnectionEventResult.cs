/*
 * Holds the outcome reported when a connection attempt finishes.
 */
namespace VeltaLio.Tools.ProtocolStack.LinkLayer
{
    public class ConnectionEventResult
    {
        public EnumConnectionResult ConnectionResult;

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string AdditionalMessage = "";

        public ConnectionEventResult()
        {
        }
    }
}
