/*
 * Models a device's troubleshooting data as three sections under the JSON keys info, capabilities
 * and settings. Each section holds arbitrary JSON and starts as an empty object, so a new Device
 * serializes as three empty objects.
 */
#region Namespace Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion Namespace Using Directives

namespace VeltaLio.Configuration.Troubleshooting
{
    class Device
    {
        #region Fields

        public const string KEY_DEVICE_INFO = "info";
        public const string KEY_DEVICE_CAPABILITIES = "capabilities";
        public const string KEY_DEVICE_SETTINGS = "settings";

        [JsonProperty(KEY_DEVICE_INFO)]
        public JToken Info = new JObject();

        [JsonProperty(KEY_DEVICE_CAPABILITIES)]
        public JToken Capabilities = new JObject();

        [JsonProperty(KEY_DEVICE_SETTINGS)]
        public JToken Settings = new JObject();
        #endregion Fields
    }
}
