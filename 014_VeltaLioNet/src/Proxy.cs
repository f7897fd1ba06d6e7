using System.Net;
using System.Net.Sockets;

namespace VeltaLio.Net
{
    public class Proxy
    {
        private static IProxy proxy;
        private static ICredentials proxyCredentials;

        public static void Register(IProxy proxy)
        {
            Proxy.proxy = proxy;
        }

        /// <summary>
        /// Registers the system proxy, so TCP connections go through the default web proxy where it serves the host.
        /// </summary>
        public static void Register()
        {
            Register(new SystemProxy());
        }

        public static bool CheckProxyConfiguration(string host, int port, out Socket socket)
        {
            socket = null;
            // With no IProxy registered, this returns false and socket stays null.
            return (proxy?.CheckProxyConfiguration(host, port, out socket)) ?? false;
        }

        /// <summary>
        /// Sets the default web proxy to use for all HttpClient instances
        /// </summary>
        /// <param name="proxy">Web proxy to use</param>
        public static void SetWebProxy(IWebProxy proxy)
        {
            // An HttpClient built earlier keeps the previous proxy until RefreshHttpClient.
            WebRequest.DefaultWebProxy = proxy;
        }

        /// <summary>
        /// Sets the credentials that are associated with the default proxy for HttpClient requests
        /// </summary>
        /// <param name="userName">Username for proxy authentication</param>
        /// <param name="password">Password for proxy authentication</param>
        public static void SetWebProxyCredentials(string userName, string password)
        {
            proxyCredentials = new NetworkCredential(userName, password);
            // Applied through GetCredentials so the default proxy and GetCredentials always agree.
            WebRequest.DefaultWebProxy.Credentials = Proxy.GetCredentials();
            // A client already built may keep the credentials it was first sent with (Mono does), so the next
            // request goes through a new one.
            Http.RefreshHttpClient();
        }

        /// <summary>
        /// Sets the credentials that are associated with the default proxy for HttpClient requests
        /// </summary>
        /// <param name="credentials">Credentials for proxy authentication</param>
        public static void SetWebProxyCredentials(ICredentials credentials)
        {
            proxyCredentials = credentials;
            WebRequest.DefaultWebProxy.Credentials = Proxy.GetCredentials();
        }
        public static ICredentials GetCredentials()
        {
            // Falls back to the current user's default credentials when none were set.
            return proxyCredentials ?? CredentialCache.DefaultCredentials;
        }
    }
}
