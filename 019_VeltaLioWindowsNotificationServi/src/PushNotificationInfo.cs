/*
 * Holds the channel URI that is written to disk as JSON, which with default serializer options
 * looks like {"PushNotificationHandle":"<uri>"}.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace VeltaLio.Windows.NotificationService
{
    public class PushNotificationInfo
    {
        public String PushNotificationHandle { get; set; }

        public Task SerializeAsync(Stream stream)
        {
            if (null == stream)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            if (!stream.CanWrite)
            {
                throw new ArgumentException(@"Stream is not writeable");
            }
            // The task is returned unawaited, so the caller must await it before disposing the
            // stream.
            var task = JsonSerializer.SerializeAsync(stream, this);
            return task;
        }
    }
}
