/*
 * Defines the JSON shape of a session request, holding admin details and a device name, with names
 * mapped by Newtonsoft.Json attributes. Each member starts as an empty object or string, so a
 * fresh instance serializes with no null values.
 */
using Newtonsoft.Json;

namespace VeltaLio.Tools.ProtocolStack
{
    public class SessionRequestOptions
    {
        [JsonProperty("admin")]
        public AdminInfo Admin { get; set; } = new AdminInfo();

        [JsonProperty("device")]
        public RemoteDevice Device { get; set; } = new RemoteDevice();
    }

    public class AdminInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        [JsonProperty("admin_uuid")]
        public string AdminUuid { get; set; } = string.Empty;
    }

    public class RemoteDevice
    {
        [JsonProperty("friendly_name")]
        public string DeviceFriendlyName { get; set; } = string.Empty;
    }
}
