namespace VeltaLio.Net
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using VeltaLio.Diagnostics;

    /// <summary>
    /// The system's web proxy for TCP connections: where the default web proxy serves a host, the
    /// connection is tunnelled through it with HTTP CONNECT, with the proxy credentials if any.
    /// </summary>
    public class SystemProxy : IProxy
    {
        public bool CheckProxyConfiguration(string host, int port, out Socket socket)
        {
            socket = null;
            var target = new Uri($"https://{host}:{port}");
            var webProxy = WebRequest.DefaultWebProxy;
            var proxyUri = webProxy?.GetProxy(target);
            if (proxyUri == null || webProxy.IsBypassed(target) || proxyUri == target)
            {
                return false;
            }

            var tcpClient = new TcpClient(proxyUri.Host, proxyUri.Port);
            var request = new StringBuilder($"CONNECT {host}:{port} HTTP/1.1\r\nHost: {host}:{port}\r\n");
            var credential = Proxy.GetCredentials()?.GetCredential(proxyUri, "Basic");
            if (!string.IsNullOrEmpty(credential?.UserName))
            {
                var token = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credential.UserName}:{credential.Password}"));
                request.Append($"Proxy-Authorization: Basic {token}\r\n");
            }

            request.Append("\r\n");
            var stream = tcpClient.GetStream();
            var bytes = Encoding.ASCII.GetBytes(request.ToString());
            stream.Write(bytes, 0, bytes.Length);

            // Read the reply headers byte by byte, so nothing of the tunnelled stream is consumed.
            var reply = new StringBuilder();
            while (!reply.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }

                reply.Append((char)b);
            }

            var status = reply.ToString().Split(' ');
            if (status.Length > 1 && status[1] == "200")
            {
                socket = tcpClient.Client;
                return true;
            }

            Logger.LogWarning(nameof(SystemProxy), nameof(CheckProxyConfiguration), $"Proxy {proxyUri} refused CONNECT {host}:{port}: {reply.ToString().Trim()}");
            tcpClient.Close();
            return false;
        }
    }
}
