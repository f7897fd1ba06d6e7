/*
 * Records enrollment attempts as JSON: the active attempt plus a queue of earlier ones capped at
 * ten. Each EnrollmentDetails maps its fields to short JSON keys and starts with empty strings, a
 * status code of zero and a status of -1.
 */
#region Namespace Using Directives

using System.Collections.Generic;
using Newtonsoft.Json;

#endregion Namespace Using Directives

namespace VeltaLio.Configuration.Troubleshooting
{
    class Enrollment
    {
        #region Fields

        public const int MAX_HISTORY = 10;

        public const string KEY_ENROLLMENT_ACTIVE = "active";
        public const string KEY_ENROLLMENT_HISTORY = "history";

        [JsonProperty(KEY_ENROLLMENT_ACTIVE)]
        public EnrollmentDetails Active = new EnrollmentDetails();

        [JsonProperty(KEY_ENROLLMENT_HISTORY)]
        public Queue<EnrollmentDetails> History { get; private set; } = new Queue<EnrollmentDetails>();
        #endregion Fields

        #region Methods

        /// <summary>
        /// Keeps at most MAX_HISTORY entries by dropping the oldest after each enqueue. With ten
        /// stored, adding an eleventh makes the count 11, so one is dequeued and the count is back
        /// to ten. A longer queue loaded from JSON stays at its size, because each call removes
        /// just one entry.
        /// </summary>
        public void AppendHistory(EnrollmentDetails details)
        {
            // A JSON null for history leaves the property null after deserialization, so the queue
            // is recreated here.
            if (History == null)
            {
                History = new Queue<EnrollmentDetails>();
            }

            History.Enqueue(details);
            if (History.Count > MAX_HISTORY)
            {
                History.Dequeue();
            }
        }

        #endregion Methods
    }

    class EnrollmentDetails
    {
        #region Fields

        public const string KEY_ENROLLMENT_SERVER_URL = "server";
        public const string KEY_ENROLLMENT_TENANT = "tenant";
        public const string KEY_ENROLLMENT_UDID = "udid";
        public const string KEY_ENROLLMENT_TIMESTAMP = "timeStamp";
        public const string KEY_ENROLLMENT_STATUS = "status";
        public const string KEY_ENROLLMENT_STATUS_CODE = "statusCode";
        public const string KEY_ENROLLMENT_DESCRIPTION = "description";

        [JsonProperty(KEY_ENROLLMENT_STATUS_CODE)]
        public int StatusCode;

        [JsonProperty(KEY_ENROLLMENT_SERVER_URL)]
        public string ServerUrl = string.Empty;

        [JsonProperty(KEY_ENROLLMENT_TENANT)]
        public string Tenant = string.Empty;

        [JsonProperty(KEY_ENROLLMENT_UDID)]
        public string Udid = string.Empty;

        [JsonProperty(KEY_ENROLLMENT_TIMESTAMP)]
        public string Timestamp = string.Empty;

        [JsonProperty(KEY_ENROLLMENT_STATUS)]
        public int Status = -1;

        [JsonProperty(KEY_ENROLLMENT_DESCRIPTION)]
        public string Description = string.Empty;

        #endregion Fields
    }
}
