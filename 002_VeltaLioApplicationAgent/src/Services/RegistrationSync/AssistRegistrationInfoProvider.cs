/*
 * Reads the device's enrollment record through the injected device controller and maps it into a
 * RegistrationInfo, returned as an already completed task. An enrolled device yields a filled
 * record and an unenrolled one an empty record, both with Success true. Only an exception gives
 * false with null info. Entry and exit are logged around every call.
 */
using VeltaLio.Application.Communication.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using VeltaLio.Diagnostics;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    /// <summary>
    /// Gets the registration information using assist.
    /// </summary>
    [SuppressMessage("Sonar rule", "cs:S101", Justification = "Ignore for now.")]
    public class AssistRegistrationInfoProvider : IRegistrationInfoProvider
    {
        private readonly IDeviceController deviceController;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssistRegistrationInfoProvider" /> class.
        /// </summary>
        /// <param name="deviceController">The device controller instance.</param>
        public AssistRegistrationInfoProvider(IDeviceController deviceController)
        {
            this.deviceController = deviceController;
        }

        /// <inheritdoc />
        public Task<(bool Success, RegistrationInfo Info)> TryGetRegistrationInfo(int timeoutMs = 3000)
        {
            Logger.LogEnter(nameof(AssistRegistrationInfoProvider), nameof(TryGetRegistrationInfo));
            try
            {
                // Reloaded before anything is read, so the enrollment check and the field mapping
                // below both use the refreshed record.
                deviceController.ReloadEnrollmentInfo();
                if (!deviceController.EnrollmentInfo.IsEnrolled)
                {
                    // Not being enrolled counts as success, so callers must tell "no registration"
                    // from failure by the empty info, not by the flag.
                    return Task.FromResult((true, new RegistrationInfo()));
                }

                // TrimEnd removes every trailing slash, so "a/b//" becomes "a/b". DeviceId is
                // stored as EmmId.
                var registrationInfo = new RegistrationInfo
                                       {
                                           Server = deviceController.EnrollmentInfo.AnchorUrl.TrimEnd('/'),
                                           TenantId = deviceController.EnrollmentInfo.TenantId,
                                           EmmId = deviceController.EnrollmentInfo.DeviceId,
                                           DeviceOwnership = deviceController.EnrollmentInfo.DeviceOwnership,
                                           EnrollmentId = deviceController.EnrollmentInfo.Id,
                                           EnrollmentPin = deviceController.EnrollmentInfo.Pin,
                                       };
                return Task.FromResult((true, registrationInfo));
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(AssistRegistrationInfoProvider), $"{nameof(TryGetRegistrationInfo)}", e);
                // Any exception, such as a null AnchorUrl, ends here as (false, null) rather than
                // as a faulted task.
                return Task.FromResult<(bool, RegistrationInfo)>((false, null));
            }
            finally
            {
                // Runs on all three return paths, so entry and exit logs stay paired.
                Logger.LogExit(nameof(AssistRegistrationInfoProvider), nameof(TryGetRegistrationInfo));
            }
        }
    }
}
