/*
 * Reads the device's enrollment data from the device controller and turns it into a registration
 * record for sync. The controller's data is reloaded first, and then it is read. A device that is
 * not enrolled gives success with an empty record. Any exception gives failure with no record.
 */
using System;
using System.Threading.Tasks;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Diagnostics;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    public class AssistRegistrationInfoProvider : IRegistrationInfoProvider
    {
        private readonly Device.IDeviceController deviceController;
        public AssistRegistrationInfoProvider(Device.IDeviceController deviceController)
        {
            this.deviceController = deviceController;
        }

        /// <summary>
        /// Nothing here is awaited: every path returns an already-completed task.
        /// </summary>
        public Task<(bool status, RegistrationInfo registrationInfo)> TryGetRegistrationInfo(int timeoutMs = 3000)
        {
            Logger.LogEnter(nameof(AssistRegistrationInfoProvider), nameof(TryGetRegistrationInfo));
            try
            {
                // reload the pin each time as it could have change. Pin should have been updated by the agent service and we should get the new one.
                deviceController.ReloadEnrollmentInfo();

                // Not being enrolled counts as success. Callers get status true with a default
                // RegistrationInfo, so they can tell "no enrollment" apart from a read error,
                // which returns false.
                if (!deviceController.EnrollmentInfo.IsEnrolled)
                {
                    return Task.FromResult((true, registrationInfo: new RegistrationInfo()));
                }

                // TrimEnd removes every trailing slash, so an anchor URL ending in "host//" is
                // stored as "host".
                var registrationInfo = new RegistrationInfo
                {
                    Server = deviceController.EnrollmentInfo.AnchorUrl.TrimEnd('/'),
                    TenantId = deviceController.EnrollmentInfo.TenantId,
                    EmmId = deviceController.EnrollmentInfo.DeviceId,
                    DeviceOwnership = deviceController.EnrollmentInfo.DeviceOwnership,
                    EnrollmentId = deviceController.EnrollmentInfo.Id,
                    EnrollmentPin = deviceController.EnrollmentInfo.Pin
                };

                return Task.FromResult((true, registrationInfo));
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(AssistRegistrationInfoProvider), nameof(TryGetRegistrationInfo), ex);
                // Returning false with a null record is the only failure signal. The exception is
                // logged and not rethrown.
                return Task.FromResult<(bool, RegistrationInfo)>((false, null));
            }
            finally
            {
                Logger.LogExit(nameof(AssistRegistrationInfoProvider), nameof(TryGetRegistrationInfo));
            }
        }
    }
}
