namespace VeltaLio.Tools.ProtocolStack.LinkLayer
{
    /// <summary>
    /// Where and how a link connects: the remote end point, the transport, and where the
    /// certificates for a secure transport come from.
    /// </summary>
    public class RawTransportChannelConfig
    {
        public EndPoint RemoteEndpoint { get; } = new EndPoint();

        public enumTransportChannel transportChannelInUse = enumTransportChannel.TCP;

        public PkiConfig PKI { get; } = new PkiConfig();

        public class EndPoint
        {
            public string Address { get; set; }

            public int Port { get; set; }
        }

        public class PkiConfig
        {
            public CertLocation Location { get; set; }

            public enum CertLocation
            {
                /// <summary>
                /// Certificates are read from files rather than from a certificate store.
                /// </summary>
                File
            }
        }
    }
}
