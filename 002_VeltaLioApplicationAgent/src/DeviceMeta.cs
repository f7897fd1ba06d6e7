using System.Collections.Specialized;
using VeltaLio.Channels.AnchorChannel;

namespace VeltaLio.Device
{
    /// <summary>
    /// Facts about the device and the agent that go with every HTTP request as the custom headers
    /// the server reads.
    /// </summary>
    public static class DeviceMeta
    {
        public static string OS { get; set; }
        public static string Make { get; set; }
        public static string Model { get; set; }
        public static string OSVersion { get; set; }
        public static string ClientVersion { get; set; }
        public static string EMMID { get; set; }

        /// <summary>
        /// One header per value that is set.
        /// </summary>
        public static NameValueCollection GetHTTPHeaderCollection()
        {
            var headers = new NameValueCollection();
            Add(headers, CustomHttpHeaders.OS, OS);
            Add(headers, CustomHttpHeaders.Make, Make);
            Add(headers, CustomHttpHeaders.Model, Model);
            Add(headers, CustomHttpHeaders.OSVersion, OSVersion);
            Add(headers, CustomHttpHeaders.ClientVersion, ClientVersion);
            Add(headers, CustomHttpHeaders.EMMID, EMMID);
            return headers;
        }

        private static void Add(NameValueCollection headers, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                headers[name] = value;
        }
    }
}
