// Stand-in for Windows itself: Windows.Networking.Connectivity (the internet connection profile, taken from
// this machine's interfaces: a gateway means internet access) and Windows.Networking.PushNotifications
// (the push service is not reachable from here: a channel is a new random token on https://localhost/).
// Only the members the programs call.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel
    {
        None = 0,
        LocalAccess = 1,
        ConstrainedInternetAccess = 2,
        InternetAccess = 3,
    }

    public sealed class ConnectionProfile
    {
        private readonly NetworkInterface _adapter;

        internal ConnectionProfile(NetworkInterface adapter)
        {
            _adapter = adapter;
        }

        public NetworkConnectivityLevel GetNetworkConnectivityLevel() =>
            _adapter.OperationalStatus != OperationalStatus.Up ? NetworkConnectivityLevel.None
            : _adapter.GetIPProperties().GatewayAddresses.Count > 0 ? NetworkConnectivityLevel.InternetAccess
            : NetworkConnectivityLevel.LocalAccess;
    }

    public static class NetworkInformation
    {
        /// <summary>The profile of the first connected adapter with a gateway, else of any connected one, else null.</summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
                .OrderByDescending(n => n.GetIPProperties().GatewayAddresses.Count > 0)
                .ToList();
            return adapters.Count == 0 ? null : new ConnectionProfile(adapters[0]);
        }
    }
}

namespace Windows.Networking.PushNotifications
{
    public sealed class PushNotificationChannel
    {
        internal PushNotificationChannel(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public static class PushNotificationChannelManager
    {
        public static Task<PushNotificationChannel> CreatePushNotificationChannelForApplicationAsync() => Task.Run(() =>
        {
            var token = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(token);
            }
            return new PushNotificationChannel($"https://localhost/?token={Uri.EscapeDataString(Convert.ToBase64String(token))}");
        });
    }
}
