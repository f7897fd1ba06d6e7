using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VeltaLio.Tests.AgentApp
{
    /// <summary>
    /// An HTTP proxy on 127.0.0.1 that answers 407 until a request carries the credentials user/secret, and passes
    /// those requests on to 127.0.0.1 at the port they name, one request a connection.
    /// </summary>
    internal sealed class CredentialProxy : IDisposable
    {
        private const string Credentials = "Proxy-Authorization: Basic dXNlcjpzZWNyZXQ=";
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private int passed;

        public CredentialProxy()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Pass(client));
                }
            });
        }

        public string Url => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>The requests that came with the credentials.</summary>
        public int Passed => passed;

        private void Pass(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                    head.Append((char)stream.ReadByte());
                var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var length = lines.Where(line => line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    .Select(line => int.Parse(line.Substring(15))).FirstOrDefault();
                var body = new byte[length];
                for (var read = 0; read < length;)
                    read += stream.Read(body, read, length - read);

                if (!lines.Contains(Credentials))
                {
                    var refusal = "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"p\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(refusal), 0, refusal.Length);
                    return;
                }
                Interlocked.Increment(ref passed);
                var request = lines[0].Split(' ');
                var target = new Uri(request[1]);
                var headers = lines.Skip(1).Where(line => !new[] { "Proxy-", "Connection", "Host", "Expect" }.Any(line.StartsWith));
                var forward = Encoding.ASCII.GetBytes($"{request[0]} {target.PathAndQuery} HTTP/1.1\r\nHost: 127.0.0.1:{target.Port}\r\n"
                    + string.Concat(headers.Select(line => line + "\r\n")) + "Connection: close\r\n\r\n");
                using (var server = new TcpClient("127.0.0.1", target.Port))
                using (var upstream = server.GetStream())
                {
                    upstream.Write(forward, 0, forward.Length);
                    upstream.Write(body, 0, length);
                    upstream.CopyTo(stream);
                }
            }
        }

        public void Dispose() => listener.Stop();
    }
}
