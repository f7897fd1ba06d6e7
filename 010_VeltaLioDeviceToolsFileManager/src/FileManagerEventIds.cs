namespace VeltaLio.Device.Tools.FileManager
{
    /// <summary>
    /// Base event IDs for <see cref="FileManagerBase"/>, specific server protocols should offset these IDs when logging events.
    /// </summary>
    public static class FileManagerEventIds
    {
        /// <summary>
        /// Indicates a connection to the host over the specified medium.
        /// Expected values include: Serial port number or Network-IP:Port.
        /// </summary>
        public static readonly int Connected = 2;

        /// <summary>
        /// Authentication request.
        /// </summary>
        public static readonly int Authenticate = 3;

        /// <summary>
        /// Client disconnect.
        /// </summary>
        public static readonly int Disconnect = 4;

        /// <summary>
        /// Link down on the protocol specified in the data.
        /// </summary>
        public static readonly int LinkDown = 100;

        /// <summary>
        /// Link up on the protocol specified in the data.
        /// </summary>
        public static readonly int LinkUp = 101;
    }
}
