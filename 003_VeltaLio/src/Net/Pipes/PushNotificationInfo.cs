using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// The push-notification handle file that the notification service writes as JSON, read back by
    /// the agent.
    /// </summary>
    public class PushNotificationInfo
    {
        public string PushNotificationHandle { get; set; }

        public static async Task<PushNotificationInfo> Deserialize(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<PushNotificationInfo>(await reader.ReadToEndAsync().ConfigureAwait(false));
            }
        }
    }
}
