/*
 * Tracks recent sessions for troubleshooting. SessionDetails holds one session's timestamp,
 * handle, status code and description, and Sessions keeps a queue of at most ten. Sessions loads
 * and stores that queue in a persistent container under the sessions key, and AppendHistory drops
 * the oldest entry when an append goes past the cap.
 */
#region Namespace Using Directives

using System.Collections.Generic;
using Newtonsoft.Json;

#endregion Namespace Using Directives

namespace VeltaLio.Configuration.Troubleshooting
{
    class SessionDetails
    {
        #region Fields

        public const string KEY_SESSION_TIMESTAMP = "timestamp";
        public const string KEY_SESSION_HANDLE = "handle";
        public const string KEY_SESSION_STATUS_CODE = "statusCode";
        public const string KEY_SESSION_DESCRIPTION = "description";

        [JsonProperty(KEY_SESSION_STATUS_CODE)]
        public int StatusCode;

        [JsonProperty(KEY_SESSION_TIMESTAMP)]
        public string Timestamp = string.Empty;

        [JsonProperty(KEY_SESSION_HANDLE)]
        public string Handle = string.Empty;

        [JsonProperty(KEY_SESSION_DESCRIPTION)]
        public string Description = string.Empty;
        #endregion Fields
    }

    class Sessions
    {
        #region Fields

        public const int MAX_HISTORY = 10;
        public const string KEY_SESSIONS = "sessions";

        [JsonProperty(KEY_SESSIONS)]
        public Queue<SessionDetails> History { get; private set; } = new Queue<SessionDetails>();
        #endregion Fields

        #region Methods

        public void ReadFromPersistantDataContainer(IPersistentDataContainer container)
        {
            // The current queue is the fallback, so a missing key or a value that will not convert
            // leaves History unchanged.
            History = container.GetDefaultValueIfNotExists(KEY_SESSIONS, History);
        }

        public void SaveToPersistantDataContainer(IPersistentDataContainer container)
        {
            // Writes the whole queue under one key. With a JsonPersistentDataContainerBase, this
            // also saves the file.
            container.SetValue(KEY_SESSIONS, History);
        }

        public void AppendHistory(SessionDetails details)
        {
            if (History == null)
            {
                History = new Queue<SessionDetails>();
            }

            History.Enqueue(details);
            if (History.Count > MAX_HISTORY)
            {
                History.Dequeue();
            }
        }

        #endregion Methods
    }
}
