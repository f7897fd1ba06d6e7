using VeltaLio.Channels;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Configuration;
using VeltaLio.Configuration.Troubleshooting;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace VeltaLio.Device
{
    /// <summary>
    /// Enrolls the device with the Anchor server through the anchor client, keeps the outcome in the enrollment
    /// record and in the troubleshooting history, and sends the device information. The status codes it returns
    /// and records are StatusCodes values; -1 means the server did not do what was asked.
    /// </summary>
    public class Enroller : IEnroller
    {
        private const string DeviceInfoUpdatedKey = "DeviceInfoUpdated";
        private readonly IEnrollmentInfo enrollmentInfo;
        private readonly IAnchorClient anchorClient;

        public Enroller(IEnrollmentInfo enrollmentInfo, IAnchorClient anchorClient)
        {
            this.enrollmentInfo = enrollmentInfo;
            this.anchorClient = anchorClient;
        }

        /// <summary>
        /// Enrolls with the id and PIN of the registration. Without an id the device is first pre-enrolled under the
        /// request's identity token: the uuid it gets is the id, and the token the PIN. Unless forced (by the argument
        /// or the ForceEnroll setting), a device the server still knows as enrolled is left as it is.
        /// </summary>
        public async Task<Tuple<int, string>> EnrollAsync(EnrollmentRequest request, bool forceEnroll, IEnvironment environment, IEnumerable<ushort> registeredTools)
        {
            forceEnroll |= SettingsDataContainer.Local.GetValue<bool>(ConfigurationKeys.Registration.ForceEnroll);
            if (!forceEnroll && await VerifyEnrollmentAsync().SuppressContextFlow())
            {
                return Tuple.Create((int)StatusCodes.OK, "Already enrolled");
            }

            var id = enrollmentInfo.Id;
            var pin = enrollmentInfo.Pin;
            if (string.IsNullOrEmpty(id))
            {
                var preEnrollment = await anchorClient.PreEnrollAsync(enrollmentInfo.AnchorUrl, request?.DeviceIdentifier, request?.AlternateIdentifier,
                    enrollmentInfo.PKOI, enrollmentInfo.PKOID, enrollmentInfo.CryptoSuite, request?.IdentityToken).SuppressContextFlow();
                if (preEnrollment == null)
                {
                    return AppendHistory(-1, "Pre-enrollment failed");
                }

                enrollmentInfo.PKOI = (byte)preEnrollment.Item2;
                enrollmentInfo.PKOID = (byte)preEnrollment.Item3;
                id = preEnrollment.Item1;
                pin = request?.IdentityToken;
            }

            var enrollment = await anchorClient.EnrollAsync(enrollmentInfo.AnchorUrl, id, pin, enrollmentInfo.CryptoSuite).SuppressContextFlow();
            if (enrollment == null)
            {
                enrollmentInfo.IsEnrolled = false;
                enrollmentInfo.State = EnrollmentStatus.NotRegistered;
                return AppendHistory(-1, "Enrollment failed");
            }

            enrollmentInfo.Uuid = enrollment.Item1;
            enrollmentInfo.Key = enrollment.Item2;
            enrollmentInfo.ServerAlias = enrollment.Item3;
            enrollmentInfo.AlternativeDeviceId = request?.AlternateIdentifier;
            enrollmentInfo.IsEnrolled = true;
            enrollmentInfo.State = EnrollmentStatus.Registered;
            Logger.LogInformation(nameof(Enroller), nameof(EnrollAsync), $"Enrolled: {enrollmentInfo}");
            var result = AppendHistory((int)StatusCodes.OK, "Enrolled");

            SettingsDataContainer.Local.SetValue(DeviceInfoUpdatedKey, false);
            await UpdateDeviceInfoAsync(environment, registeredTools).SuppressContextFlow();
            return result;
        }

        /// <summary>
        /// The server is told first; the local enrollment is cleared whatever it answers.
        /// </summary>
        public async Task<bool> UnEnrollAsync()
        {
            var unenrolled = await anchorClient.UnEnrollAsync(enrollmentInfo.AnchorUrl, enrollmentInfo.Uuid, enrollmentInfo.Key, enrollmentInfo.CryptoSuite).SuppressContextFlow();
            enrollmentInfo.IsEnrolled = false;
            enrollmentInfo.State = EnrollmentStatus.NotRegistered;
            enrollmentInfo.Uuid = null;
            enrollmentInfo.Key = null;
            SettingsDataContainer.Local.SetValue(DeviceInfoUpdatedKey, false);
            AppendHistory(unenrolled ? (int)StatusCodes.OK : -1, unenrolled ? "Unenrolled" : "Unenrolled here; the server did not confirm");
            return unenrolled;
        }

        /// <summary>
        /// True when the device is enrolled here and the server still knows the enrollment as valid.
        /// </summary>
        public async Task<bool> VerifyEnrollmentAsync()
        {
            if (!enrollmentInfo.IsEnrolled || string.IsNullOrEmpty(enrollmentInfo.Uuid))
            {
                return false;
            }

            var (_, valid) = await anchorClient.IsEnrollmentValidAsync(enrollmentInfo.AnchorUrl, enrollmentInfo.Uuid, enrollmentInfo.Key, enrollmentInfo.CryptoSuite).SuppressContextFlow();
            return valid;
        }

        /// <summary>
        /// The enrollment server has no call that hands out user-interface policies, so there are
        /// never newer ones to fetch.
        /// </summary>
        public Task<bool> GetLatestPolicyAsync(string locale)
        {
            Logger.LogInformation(nameof(Enroller), nameof(GetLatestPolicyAsync), $"No policies to fetch for {locale}");
            return Task.FromResult(false);
        }

        /// <summary>
        /// Sends the device information once per enrollment.
        /// </summary>
        public async Task<bool> CheckUpdateDeviceInfoAsync(IEnvironment environment, IEnumerable<ushort> registeredTools)
        {
            if (!enrollmentInfo.IsEnrolled)
            {
                return false;
            }

            if (SettingsDataContainer.Local.GetValue<bool>(DeviceInfoUpdatedKey))
            {
                return true;
            }

            return await UpdateDeviceInfoAsync(environment, registeredTools).SuppressContextFlow();
        }

        public async Task<bool> UpdateDeviceInfoAsync(IEnvironment environment, IEnumerable<ushort> registeredTools)
        {
            var updated = await anchorClient.UpdateDeviceInfoXmlAsync(enrollmentInfo.AnchorUrl, enrollmentInfo.Uuid, enrollmentInfo.Key, enrollmentInfo.CryptoSuite,
                GetDeviceInfoXml(environment, registeredTools, false)).SuppressContextFlow();
            SettingsDataContainer.Local.SetValue(DeviceInfoUpdatedKey, updated);
            return updated;
        }

        /// <summary>
        /// The second version also carries the push notification handle from the settings.
        /// </summary>
        public async Task<bool> UpdateDeviceInfoAsync_V2(IEnvironment environment, IEnumerable<ushort> registeredTools)
        {
            var updated = await anchorClient.UpdateDeviceInfoXmlAsync_V2(enrollmentInfo.AnchorUrl, enrollmentInfo.Uuid, enrollmentInfo.Key, enrollmentInfo.CryptoSuite,
                GetDeviceInfoXml(environment, registeredTools, true)).SuppressContextFlow();
            SettingsDataContainer.Local.SetValue(DeviceInfoUpdatedKey, updated);
            return updated;
        }

        private static string GetDeviceInfoXml(IEnvironment environment, IEnumerable<ushort> registeredTools, bool withPushNotificationHandle)
        {
            var system = environment?.SystemInformation;
            var info = new XElement("DeviceInfo",
                new XElement("Name", system?.Name),
                new XElement("OperatingSystem", system?.OperatingSystem),
                new XElement("OperatingSystemVersion", system?.OperatingSystemVersion),
                new XElement("Manufacturer", system?.Manufacturer),
                new XElement("Model", system?.Model),
                new XElement("ApplicationVersion", system?.ApplicationVersion),
                new XElement("Culture", system?.Culture),
                new XElement("Tools", (registeredTools ?? Enumerable.Empty<ushort>()).Select(tool => new XElement("Tool", tool))));
            if (withPushNotificationHandle)
            {
                info.Add(new XElement("PushNotificationHandle", SettingsDataContainer.Local.GetValue<string>(SettingsDataConstant.PushNotificationHandle)));
            }

            return info.ToString();
        }

        private Tuple<int, string> AppendHistory(int statusCode, string description)
        {
            TroubleshootingDataContainer.Local.AppendEnrollmentHistory(enrollmentInfo.AnchorUrl, enrollmentInfo.TenantId, enrollmentInfo.DeviceId, enrollmentInfo.IsEnrolled, statusCode, description);
            return Tuple.Create(statusCode, description);
        }
    }
}
