/*
 * Obtains a push notification channel for the application and writes its URI to a per-user JSON
 * file under the common application data folder. CreateAndSavePushNotificationChannelAsync first
 * checks connectivity, then requests the channel, then hands the URI to
 * SavePushNotificationChannel. SavePushNotificationChannel resolves the logged-on user's SID to
 * name the file. Every outcome is reported as a NotificationServiceStatus code rather than as an
 * exception.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using Windows.Networking.PushNotifications;
using VeltaLio.Windows.Utils.Helper;

namespace VeltaLio.Windows.NotificationService
{
    public class PushNotificationHelper
    {
        private readonly String _assistNotificationServiceFolder =
            $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}{Path.DirectorySeparatorChar}Assist-NS{Path.DirectorySeparatorChar}";

        private readonly String _jsonExtension = @".json";

        public async Task<Int32> CreateAndSavePushNotificationChannelAsync()
        {
            Int32 result;
            try
            {
                if (!IsInternetAvailable())
                {
                    return NotificationServiceStatus.Failure_Internet;
                }
                var pushNotificationChannel = await PushNotificationChannelManager
                    .CreatePushNotificationChannelForApplicationAsync();
                if (null == pushNotificationChannel)
                {
                    return NotificationServiceStatus.Failure_CreatePushNotificationChannel;
                }
                var pushNotificationInfo = new PushNotificationInfo
                {
                    PushNotificationHandle = pushNotificationChannel.Uri
                };
                result = await SavePushNotificationChannel(pushNotificationInfo);
            }
            catch
            {
                // Reached mainly when requesting the channel throws, since the connectivity check
                // and SavePushNotificationChannel catch their own exceptions and return codes.
                result = NotificationServiceStatus.Failure_CreatePushNotificationChannel;
            }
            return result;
        }

        private bool IsInternetAvailable()
        {
            try
            {
                var connectionProfile = NetworkInformation.GetInternetConnectionProfile();
                // Only full InternetAccess counts, so a profile reporting constrained or
                // local-only connectivity makes the caller return Failure_Internet before any
                // channel is requested.
                return null != connectionProfile &&
                       connectionProfile.GetNetworkConnectivityLevel() ==
                       NetworkConnectivityLevel.InternetAccess;
            }
            catch
            {
                return false;
            }
        }

        private async Task<Int32> SavePushNotificationChannel(
            PushNotificationInfo pushNotificationInfo)
        {
            if (null == pushNotificationInfo)
            {
                return NotificationServiceStatus.Failure_FileOperation;
            }
            try
            {
                // All users share this folder, and each user's file inside it is named by SID.
                if (!Directory.Exists(_assistNotificationServiceFolder))
                {
                    Directory.CreateDirectory(_assistNotificationServiceFolder);
                }
                using var identity = WindowsIdentity.GetCurrent();
                if (null == identity)
                {
                    return NotificationServiceStatus.Failure_WindowsIdentity;
                }
                // The logged-on user's SID can be null, so the null-conditional turns that into the
                // Failure_UserSid result.
                var userSid = identity.GetLoggedOnUserSid()?.Value;
                if (String.IsNullOrWhiteSpace(userSid))
                {
                    return NotificationServiceStatus.Failure_UserSid;
                }
                // For example, a SID of S-1-5-21-1-2-3-1001 gives the file
                // S-1-5-21-1-2-3-1001.json in the Assist-NS folder.
                var pushNotificationInfoFilePath =
                    _assistNotificationServiceFolder + userSid + _jsonExtension;
                // File.Create truncates any earlier file for this user, so the newest channel URI
                // replaces the old one. The stream stays open until serialization has been awaited
                // and the method returns.
                using var fs = File.Create(pushNotificationInfoFilePath);
                await pushNotificationInfo.SerializeAsync(fs);
            }
            catch
            {
                // Failures in directory creation, identity lookup and serialization all collapse
                // to Failure_FileOperation.
                return NotificationServiceStatus.Failure_FileOperation;
            }
            return NotificationServiceStatus.Success;
        }
    }
}
