namespace VeltaLio.Net
{
    using System.IO;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    /// <summary>
    /// A TCP client channel secured with TLS; the server's certificate is checked against the host name.
    /// </summary>
    public class SecureTcpClient : SocketClient
    {
        public SecureTcpClient(Framer framer) : base(framer)
        {
        }

        protected override async Task<Stream> CreateStreamAsync(NetworkStream networkStream, string host)
        {
            var sslStream = new SslStream(networkStream, false);
            await sslStream.AuthenticateAsClientAsync(host).SuppressContextFlow();
            return sslStream;
        }
    }
}
