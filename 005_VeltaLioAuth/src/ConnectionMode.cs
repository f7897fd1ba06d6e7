namespace VeltaLio.Auth
{
    /// <summary>
    /// Numeric values are stored as the AuthenticationMode setting; any value other than 2 is
    /// treated as attended when saved.
    /// </summary>
    public class ConnectionMode
    {
        public const ushort None = 0;
        public const ushort Attended = 1;
        public const ushort UnAttended = 2;

        /// <summary>
        /// The names the protocol stack uses for the same modes.
        /// </summary>
        public const ushort ATTENDED = Attended;
        public const ushort UNATTENDED = UnAttended;
    }
}
