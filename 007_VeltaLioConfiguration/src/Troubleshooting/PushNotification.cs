/*
 * Describes one push notification for troubleshooting output: its id, its type and whether it was
 * valid, under the JSON keys id, type and valid. A new instance has empty strings and is not
 * valid.
 */
#region Namespace Using Directives

using Newtonsoft.Json;

#endregion Namespace Using Directives

namespace VeltaLio.Configuration.Troubleshooting
{
    class PushNotification
    {
        #region Fields

        public const string KEY_PUSH_NOTIFICATION_ID = "id";
        public const string KEY_PUSH_NOTIFICATION_TYPE = "type";
        public const string KEY_PUSH_NOTIFICATION_VALID = "valid";

        [JsonProperty(KEY_PUSH_NOTIFICATION_VALID)]
        public bool Valid;

        [JsonProperty(KEY_PUSH_NOTIFICATION_ID)]
        public string Id = string.Empty;

        [JsonProperty(KEY_PUSH_NOTIFICATION_TYPE)]
        public string Type = string.Empty;
        #endregion Fields
    }
}
