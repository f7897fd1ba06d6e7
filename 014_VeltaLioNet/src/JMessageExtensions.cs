using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VeltaLio.Utils;

namespace VeltaLio.Net
{
    /// <summary>
    /// Extension methods for JMessage to provide safe logging capabilities
    /// </summary>
    public static class JMessageExtensions
    {
        private static readonly JsonSerializerSettings _redactionSettings = new JsonSerializerSettings
        {
            ContractResolver = new Utils.JsonHelper.CustomRedactionResolver(enableRedaction: true)
        };

        /// <summary>
        /// Creates a safe JSON string representation of the JMessage with the inner data resolved to its concrete type.
        /// Sensitive fields in the data payload are redacted.
        /// Use this instead of ToString()/JsonConvert.SerializeObject for any logging of JMessage objects.
        /// </summary>
        /// <param name="message">The JMessage to convert to a safe log string</param>
        /// <returns>A safe JSON string representation for logging</returns>
        public static string ToSafeLogString(this JMessage message)
        {
            // Returns the text "null" so logging a missing message never throws.
            if (message == null)
                return "null";

            // Built by hand so Data goes through GetSafeDataValue instead of being serialized raw.
            var safeMessage = new JObject
            {
                ["sequence-number"] = message.SequenceNumber,
                ["reference-sequence-number"] = message.ReferenceSequenceNumber,
                ["action"] = message.Action,
                ["data-type"] = message.Type,
                ["data"] = GetSafeDataValue(message)
            };

            return JsonConvert.SerializeObject(safeMessage);
        }

        /// <summary>
        /// Resolves JMessage.Data to its concrete type via TypeResolver and returns
        /// a redacted JToken using that type's properties. Falls back to raw data if
        /// the runtime type cannot be resolved.
        /// </summary>
        private static JToken GetSafeDataValue(JMessage message)
        {
            // Yields the JSON string "null", not a JSON null value.
            if (message.Data == null)
                return "null";

            try
            {
                // Without a resolvable type, the data is logged as received, with no redaction.
                if (!string.IsNullOrWhiteSpace(message.Type))
                {
                    var resolvedType = TypeResolver.Resolve(message.Type);
                    if (resolvedType != null)
                    {
                        // The round trip through the concrete type applies redaction to its
                        // properties. JSON fields that type lacks are dropped.
                        var redactedJson = JsonConvert.SerializeObject(message.Data.ToObject(resolvedType), _redactionSettings);
                        return JToken.Parse(redactedJson);
                    }
                }

                // Unresolvable type — use raw data as is. A copy: adding Data itself to the log
                // object would make that object its parent, and Data.Root the whole log line.
                return message.Data.DeepClone();
            }
            catch (Exception ex)
            {
                // Errors become text in the log line, so ToString never throws from here.
                return $"[serialization error: {ex.Message}]";
            }
        }
    }
}
