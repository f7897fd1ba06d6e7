/*
 * Gets an endpoint's host: a DnsEndPoint's name, an IPEndPoint's address text, or an empty string
 * for null or any other endpoint type.
 */
namespace VeltaLio.Net
{
    using System.Net;

    public static class EndPointExtensions
    {
        public static string GetRemoteHost(this EndPoint endPoint)
        {
            if (endPoint is DnsEndPoint dnsEndpoint)
            {
                return dnsEndpoint?.Host;
            }

            if (endPoint is IPEndPoint ipEndpoint)
            {
                return ipEndpoint?.Address.ToString();
            }

            return string.Empty;
        }
    }
}
