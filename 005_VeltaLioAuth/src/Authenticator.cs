/*
 * Decides, per session handle and module id, whether a remote tool may proceed, and drives the PIN
 * challenge that proves it. AuthenticateAsync is the entry point. Without a request it settles the
 * connection mode through CheckEligibility until initial authentication is recorded, shows the
 * privacy notice, then issues a PIN challenge or returns Success or Forbidden after any consent
 * prompt. With a request it checks the challenge response against the cached challenge and the
 * in-memory PIN. User interaction goes out through events, and state persists through
 * AuthProperties.
 */
namespace VeltaLio.Auth
{
    using VeltaLio.Diagnostics;
    using VeltaLio.Diagnostics.Device;
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Configuration;
    using SecurityDescriptor;
    using System.Linq;

    public class Authenticator
    {
        /// <summary>
        /// Created on first use of Instance; the private constructor keeps this the only instance.
        /// </summary>
        private static Authenticator _Singleton;
        /// <summary>
        /// Only the most recent challenge is kept. Each CreatePinChallengeRequest call replaces it,
        /// and every incoming response is compared against it.
        /// </summary>
        internal PinChallengeRequest cachedChallenge;

        public static Authenticator Instance
        {
            get
            {
                return _Singleton ?? (_Singleton = new Authenticator());
            }
        }

        /// <summary>
        /// Handlers return the user's dialog answer. NotifyUserAsync reads a missing or throwing
        /// handler as None.
        /// </summary>
        public event UserPromptEventHandler<UserPromptEventArgs> UserPrompt;

        /// <summary>
        /// Receives the module id and returns the user's answer to the unattended-access prompt. A
        /// missing or throwing handler counts as None.
        /// </summary>
        public event UserPromptEventHandler<ushort> EligibilityPrompt;

        /// <summary>
        /// Must return true for agent-originated challenges. A false or null result turns the
        /// challenge reply into Forbidden.
        /// </summary>
        public event GenerateClientSecretEventHandler GenerateClientSecret;

        /// <summary>
        /// Raised on a worker thread after a PIN response verifies; AuthenticateAsync does not wait
        /// for handlers.
        /// </summary>
        public event EventHandler SessionAuthenticated;

        private Authenticator()
        {

        }

        public byte GetDeviceOperatingMode()
        {
            // Kiosk is checked first, so a kiosk device that is also corporate-owned reports
            // Kiosk.
            if (DeviceMode.Instance.IsKioskMode == true)
            {
                Logger.LogVerbose(nameof(Authenticator), nameof(GetDeviceOperatingMode), "Operating Mode is Kiosk");
                return (byte)ManagedMode.Kiosk;
            }

            var deviceOwnership = DeviceMode.Instance.DeviceOwnership;

            if (deviceOwnership == DeviceOwnershipType.CORPORATE_DEDICATED ||
                deviceOwnership == DeviceOwnershipType.CORPORATE_SHARED)
            {
                Logger.LogVerbose(nameof(Authenticator), nameof(GetDeviceOperatingMode), "Operating Mode is EnterpriseManaged");
                return (byte)ManagedMode.EnterpriseManaged;
            }

            Logger.LogVerbose(nameof(Authenticator), nameof(GetDeviceOperatingMode), "Operating Mode is Standard");
            return (byte)ManagedMode.Standard;
        }

        /// <summary>
        /// ISDeviceUnattendedGuestAccessSupport
        /// </summary>
        private static bool ISDeviceUnattendedGuestAccessSupport(int deviceMode)
        {
            // Check if the device ownership is CORPORATE_SHARED or CORPORATE_DEDICATED and Unattended Guest Access is set in the security descriptor
            return SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor<ToolActions>(ToolActions.DeviceUnattendedGuestAccess) &&
                (deviceMode == DeviceOwnershipType.CORPORATE_SHARED || deviceMode == DeviceOwnershipType.CORPORATE_DEDICATED);
        }

        /// <summary>
        /// ISDeviceUnattendedAdminAccessSupport
        /// </summary>
        private static bool ISDeviceUnattendedAdminAccessSupport(int deviceMode)
        {
            // Check if the device ownership is CORPORATE_SHARED or CORPORATE_DEDICATED and Unattended Admin Access is set in the security descriptor
            return SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor<ToolActions>(ToolActions.DeviceUnattendedAdminAccess) &&
                (deviceMode == DeviceOwnershipType.CORPORATE_SHARED || deviceMode == DeviceOwnershipType.CORPORATE_DEDICATED);
        }

        private static bool IsKioskModeEligibleForUnattended(IDeviceMode deviceModeInstance)
        {
            // True for an active kiosk, or for a configured kiosk while the lock or login screen
            // is showing.
            return deviceModeInstance.IsKioskMode ||
                (deviceModeInstance.IsSystemLockedOrLoginScreen && deviceModeInstance.IsKioskModeConfigured);
        }

        /// <summary>
        /// Linux does not support attended mode. When SupportAttendedMode is false, force unattended mode.
        /// </summary>
        private static bool IsLinuxAttendedModeDisabled()
        {
            // Every non-Linux platform reports attended mode as allowed.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return false;
            }

            // With the default of false, Linux forces unattended unless SupportAttendedMode is
            // stored as true.
            var supportAttendedMode = SettingsDataContainer.Local
                .GetDefaultValueIfNotExists("SupportAttendedMode", false);

            if (!supportAttendedMode)
            {
                Logger.LogInformation(nameof(Authenticator), nameof(IsLinuxAttendedModeDisabled),
                    "Attended mode requested but SupportAttendedMode is disabled. Forcing unattended mode.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no Windows override applies, and CheckEligibility then goes on with
        /// its remaining rules. Guest access is tested before admin access, so when both are
        /// allowed no prompt is shown.
        /// </summary>
        private async Task<Tuple<ushort, bool>> TryResolveWindowsUnattendedCompatibilityAsync(
            string handle,
            ushort moduleId,
            ushort deviceMode,
            IDeviceMode deviceModeInstance)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ||
                !SecurityDescriptorService.Instance.IsUnattendedAdminAndGuestModeSupportCompatibility())
            {
                return null;
            }

            if (ISDeviceUnattendedGuestAccessSupport(deviceModeInstance.DeviceOwnership))
            {
                Logger.LogVerbose(nameof(Authenticator), nameof(CheckEligibility), "Connection mode: Unattended");
                return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);
            }

            if (ISDeviceUnattendedAdminAccessSupport(deviceModeInstance.DeviceOwnership))
            {
                Logger.LogVerbose(
                    nameof(Authenticator),
                    nameof(CheckEligibility),
                    $"DeviceOwnershipType: {deviceModeInstance.DeviceOwnership}; Connection mode: Unattended");
                // Admin access still needs the user's answer, or a lock screen, to settle the
                // result.
                return await GetUserAcceptanceAsync(handle, moduleId);
            }

            return null;
        }

        /// <summary>
        /// Returns the connection mode to use and a refusal flag, where true means reply Forbidden.
        /// The rules are tried in order and the first match wins: requested Attended, Windows
        /// Server, the Windows compatibility override, kiosk, IoT or LTSC, corporate-shared with an
        /// allowed tenant, any corporate device with a user prompt, then the requested mode
        /// unchanged.
        /// </summary>
        private async Task<Tuple<ushort, bool>> CheckEligibility(string handle, ushort moduleId, ushort deviceMode)
        {
            IDeviceMode deviceModeInstance = DeviceMode.Instance;

            Logger.LogVerbose(
                nameof(Authenticator),
                nameof(CheckEligibility),
                $"IsKioskMode: {deviceModeInstance.IsKioskMode}; IsKioskModeConfigured: {deviceModeInstance.IsKioskModeConfigured}; " +
                $"IsSystemLockedorLoginScreen: {deviceModeInstance.IsSystemLockedOrLoginScreen}");

            Logger.LogVerbose(nameof(Authenticator), nameof(CheckEligibility), $"ModuleId: {moduleId:X}; Connection mode: {deviceMode}");

            // If the requested connection mode is attended and Linux attended mode is disabled (SupportAttendedMode is false),
            // force the connection mode to be unattended. Linux does not support attended mode.
            if (deviceMode == ConnectionMode.Attended)
            {
                // Only a requested Attended is checked here. Linux with the setting off is the
                // single case that turns it into Unattended.
                if (IsLinuxAttendedModeDisabled())
                {
                    Logger.LogVerbose(nameof(Authenticator), nameof(CheckEligibility), "Attended mode disabled: Return Unattended (Linux)");
                    return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);
                }

                Logger.LogVerbose(nameof(Authenticator), nameof(CheckEligibility), "Connection mode: Attended");
                return new Tuple<ushort, bool>(ConnectionMode.Attended, false);
            }

            // Windows Server host (Core or Desktop Experience): no device-ownership gate here.
            if (deviceModeInstance.IsServerInstallation())
            {
                Logger.LogVerbose(nameof(Authenticator), nameof(CheckEligibility),
                    "Windows Server (Core or Desktop Experience) unattended: Unattended OTP for all tools.");
                return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);
            }

            var windowsUnattendedOverride = await TryResolveWindowsUnattendedCompatibilityAsync(
                handle,
                moduleId,
                deviceMode,
                deviceModeInstance);

            if (windowsUnattendedOverride != null)
            {
                return windowsUnattendedOverride;
            }

            // Kiosk and IoT or LTSC devices get unattended without a prompt, whatever their
            // ownership.
            if (IsKioskModeEligibleForUnattended(deviceModeInstance))
            {
                Logger.LogVerbose(
                    nameof(Authenticator),
                    nameof(CheckEligibility),
                    "KioskMode OR (SystemLocked AND KioskMode Configured): True; Connection mode: Unattended");

                return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);
            }
            else if (deviceModeInstance.IsOperatingSystemIotOrLtsc())
            {
                Logger.LogVerbose(nameof(Authenticator), nameof(CheckEligibility), "Is Windows Iot or Windows LTSC device: True; Connection mode: Unattended");
                return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);
            }
            else if (deviceModeInstance.DeviceOwnership == DeviceOwnershipType.CORPORATE_SHARED &&
                IsTenantAllowed() && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Corporate-shared devices of an allowed tenant on Windows skip the prompt. Other
                // corporate devices fall through to GetUserAcceptanceAsync below.
                Logger.LogVerbose(
                    nameof(Authenticator),
                    nameof(CheckEligibility),
                    $"DeviceOwnershipType: {deviceModeInstance.DeviceOwnership}; IsTenantAllowed: True; Connection mode: Unattended");

                return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);
            }
            else if (deviceModeInstance.DeviceOwnership == DeviceOwnershipType.CORPORATE_DEDICATED ||
                deviceModeInstance.DeviceOwnership == DeviceOwnershipType.CORPORATE_SHARED)
            {
                Logger.LogVerbose(
                    nameof(Authenticator),
                    nameof(CheckEligibility),
                    $"DeviceOwnershipType: {deviceModeInstance.DeviceOwnership}; Connection mode: Unattended");

                return await GetUserAcceptanceAsync(handle, moduleId);
            }

            // Reached when no rule matched. For example, an unattended request (2) from a standard
            // personal device keeps 2. Any value other than 2 is later stored as Attended by
            // SetConnectionMode.
            Logger.LogVerbose(nameof(Authenticator), nameof(CheckEligibility), "Fallback. Connection mode: " + deviceMode);
            return new Tuple<ushort, bool>(deviceMode, false);
        }

        /// <summary>
        /// The second parameter is passed on as the tool id for the prompt and the
        /// initial-authentication lookup.
        /// </summary>
        private async Task<Tuple<ushort, bool>> GetUserAcceptanceAsync(string handle, ushort moduleId)
        {
            // No prompt is shown while the screen is locked; unattended is granted directly.
            if (DeviceMode.Instance.IsSystemLockedOrLoginScreen == true)
            {
                Logger.LogVerbose(nameof(Authenticator), nameof(GetUserAcceptanceAsync), "IsSystemLockedOrLoginScreen: True");
                return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);
            }

            var response = await NotifyEligibilityAsync(moduleId).SuppressContextFlow();
            Logger.LogVerbose(nameof(Authenticator), nameof(GetUserAcceptanceAsync), $"Response: {response}");

            switch (response)
            {
                case ModalDialogResponse.Accept:
                    return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);

                // Deny still reports UnAttended but sets the refusal flag. AuthenticateAsync turns
                // that into Forbidden before storing any mode.
                case ModalDialogResponse.Deny:
                    return new Tuple<ushort, bool>(ConnectionMode.UnAttended, true);

                // None, or any other value, grants unattended, but first locks the workstation
                // unless this session has already finished initial authentication.
                default:
                    if (!AuthProperties.GetIsInitialAuthenticationCompleted(handle, moduleId))
                    {
                        Logger.LogVerbose(nameof(Authenticator), nameof(GetUserAcceptanceAsync), "Response is None. Lock workstation");
                        DeviceMode.Instance.LockWorkStation();
                    }

                    return new Tuple<ushort, bool>(ConnectionMode.UnAttended, false);
            }
        }

        /// <summary>
        /// Looks for the stored TenantId inside the embedded allowedTenants.json text. The id is
        /// used as a case-insensitive regular-expression pattern matched anywhere in that text,
        /// with the match limited to three seconds. An empty resource or an empty tenant id gives
        /// false.
        /// </summary>
        public bool IsTenantAllowed()
        {
            bool isAllowed = false;
            var resourceContent = GetFileContent(Assembly.GetExecutingAssembly(), "allowedTenants.json");

            if (string.IsNullOrWhiteSpace(resourceContent))
            {
                Logger.LogWarning(nameof(Authenticator), nameof(IsTenantAllowed), "Resource content is empty");
                return isAllowed;
            }

            var tenantId = SettingsDataContainer.Local.GetValue<string>("TenantId");
            if (!string.IsNullOrWhiteSpace(tenantId))
            {
                isAllowed = Regex.IsMatch(input: resourceContent,
                                      pattern: tenantId,
                                      options: RegexOptions.IgnoreCase,
                                      matchTimeout: TimeSpan.FromSeconds(3));
            }

            return isAllowed;
        }

        private static string GetFileContent(Assembly assembly, string resourceName)
        {
            if (assembly == null)
            {
                return string.Empty;
            }

            try
            {
                // Single throws when no resource name, or more than one, ends with resourceName.
                // The catch below logs that and returns an empty string.
                string fileName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(resourceName));
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    Logger.LogWarning(nameof(Authenticator), nameof(GetFileContent), $"{resourceName} does not exist");
                    return string.Empty;
                }

                // A failed stream open or read is also caught below and yields an empty string.
                using (var resourceStream = assembly.GetManifestResourceStream(fileName))
                using (var reader = new System.IO.StreamReader(resourceStream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(Authenticator), nameof(GetFileContent), ex.Message);
            }

            return string.Empty;
        }

        private async Task<ModalDialogResponse> NotifyEligibilityAsync(ushort moduleId)
        {
            // The handler runs on a thread-pool thread so the awaiting caller is not held while
            // the user answers.
            return await Task.Run<ModalDialogResponse>(() =>
            {
                try
                {
                    return EligibilityPrompt?.Invoke(this, moduleId) ?? ModalDialogResponse.None;
                }
                catch (Exception)
                {
                    return ModalDialogResponse.None;
                }
            }).SuppressContextFlow();
        }

        /// <summary>
        /// A null request means a tool is asking for access. A non-null request carries its answer
        /// to an earlier PIN challenge. alertNotifcationType is invoked with each notification type
        /// before the matching prompt, and on the unattended Success path.
        /// </summary>
        public async Task<AuthenticationResponse> AuthenticateAsync(string handle, ushort moduleId, ushort connectionMode,
            AuthenticationRequest request, Action<UserNotificationType> alertNotifcationType)
        {
            if (request == null)
            {
                // Evaluate whether the tool requested mode is supported
                if (!AuthProperties.GetIsInitialAuthenticationCompleted(handle, moduleId))
                {
                    // Eligibility runs only until initial authentication is recorded for this
                    // handle; after that the stored connection mode is reused.
                    var response = await CheckEligibility(handle, moduleId, connectionMode);

                    var eligibleConnectionMode = ConnectionMode.Attended;
                    var isNak = false;

                    (eligibleConnectionMode, isNak) = response;
                    // A refusal returns before SetConnectionMode, so the previously stored mode
                    // stays in place.
                    Diagnostics.Logger.Log($"ApListener.AuthenticateAsync Connection Mode : {connectionMode}, Eligible Connection Mode : {eligibleConnectionMode}, IsNak : {isNak}");
                    if (isNak)
                    {
                        return new AuthenticationResponse(AuthenticationResponseCode.Forbidden);
                    }

                    // SetConnectionMode on Session It Replaces existing connection mode and default to Attended for any other connection mode other than UnAttended
                    AuthProperties.SetConnectionMode(eligibleConnectionMode);

                    // Unattended connections are never shown the privacy notice, so it is marked
                    // as shown here.
                    if (eligibleConnectionMode == ConnectionMode.UnAttended)
                    {
                        AuthProperties.HasPrivacyPolicyShown = true;
                    }
                }

                // If Privacy screen has not shown to the user yet, show a notification/prompt to the user
                if (!AuthProperties.HasPrivacyPolicyShown && !(await AuthProperties.GetHasPrivacyPolicyShownAsync().SuppressContextFlow()))
                {
                    // Unattended sessions get a notice without a consent screen and pass whatever
                    // the answer. Attended sessions must Accept, and any other answer, None
                    // included, is Forbidden.
                    var privacyScreenWithUserConsentValue = await this.NotifyUserAsync(
                        moduleId,
                        AuthProperties.GetIsUnAttendedMode() ? UserNotificationType.ServiceNotificationWithoutUserConsent : UserNotificationType.ServiceNotificationWithUserConsentScreen,
                        alertNotifcationType).SuppressContextFlow();

                    if (AuthProperties.GetIsUnAttendedMode() || privacyScreenWithUserConsentValue == ModalDialogResponse.Accept)
                    {
                        AuthProperties.HasPrivacyPolicyShown = true;
                    }
                    else
                    {
                        Logger.LogCritical(nameof(Authenticator), nameof(AuthenticateAsync), $"PrivacyScreenWithUserConsent: {privacyScreenWithUserConsentValue}");
                        return new AuthenticationResponse(AuthenticationResponseCode.Forbidden);
                    }
                }

                // Create Challenge Request if session not authenticated
                if (!AuthProperties.GetIsInitialAuthenticationCompleted(handle, moduleId))
                {
                    return CreatePinChallengeRequest(handle, moduleId);
                }

                // Once initial authentication is done, unattended sessions skip per-module consent
                // and only raise the notice.
                if (AuthProperties.GetIsUnAttendedMode())
                {
                    alertNotifcationType.Invoke(UserNotificationType.ServiceNotificationWithoutUserConsent);
                    return new AuthenticationResponse(AuthenticationResponseCode.Success);
                }

                // Consent is asked once per handle and module. An accepted answer is stored, so
                // later calls go straight to Success.
                if (!AuthProperties.GetIsUserConsented(handle, moduleId))
                {
                    var response = await this.NotifyUserAsync(moduleId, UserNotificationType.ServiceRequestUserConsentScreen, alertNotifcationType).SuppressContextFlow();

                    if (response == ModalDialogResponse.Deny || response == ModalDialogResponse.None)
                    {
                        return new AuthenticationResponse(AuthenticationResponseCode.Forbidden);
                    }

                    AuthProperties.SetIsUserConsented(handle, moduleId, true);
                }

                return new AuthenticationResponse(AuthenticationResponseCode.Success);
            }
            else
            {
                // This is the PinChallengeResponse that AuthenticationRequest decoded from the
                // tool's payload.
                var chalResponse = request.AuthMessage;

                // Attended mode shows a PIN prompt first. Only Deny stops here, so None still goes
                // on to the hash check.
                if (!AuthProperties.GetIsUnAttendedMode())
                {
                    var response = await this.NotifyUserAsync(moduleId, UserNotificationType.PinPrompt, alertNotifcationType).SuppressContextFlow();
                    if (response == ModalDialogResponse.Deny)
                    {
                        return new AuthenticationResponse(AuthenticationResponseCode.Forbidden);
                    }
                }

                var pin = AuthProperties.PIN;

                // Compared against the last challenge this instance issued and the PIN held in
                // AuthProperties.
                if (chalResponse.IsHashComparable(cachedChallenge, pin))
                {
                    var resp = new AuthenticationResponse();
                    resp.ResponseCode = AuthenticationResponseCode.Success;
                    // This also adds the module to the consent list. The next request without a
                    // challenge response then reaches Success with no consent prompt.
                    AuthProperties.SetIsInitialAuthenticationCompleted(handle, moduleId);
                    // Not awaited; handlers run on a worker thread while the response returns.
                    NotifySessionAuthenticated();
                    return resp;
                }

                // A failed check answers with a fresh AuthNeeded challenge rather than Forbidden.
                // The new challenge replaces the cached one, so the old one no longer matches.
                return CreatePinChallengeRequest(handle, moduleId);
            }
        }

        /// <summary>
        /// Builds an AuthNeeded response carrying a new challenge. In unattended mode the challenge
        /// is marked Agent and GenerateClientSecret must return true. In attended mode it is marked
        /// Host and no event is raised.
        /// </summary>
        private AuthenticationResponse CreatePinChallengeRequest(string sessionHandle, ushort moduleId)
        {
            var resp = new AuthenticationResponse();
            resp.ResponseCode = AuthenticationResponseCode.AuthNeeded;          //Authentication Needed
            var challenge = new PinChallengeRequest();
            var isUnAttendedMode = AuthProperties.GetIsUnAttendedMode();
            challenge.PinOriginator = isUnAttendedMode ? PinOriginator.Agent : PinOriginator.Host;
            resp.AuthMessage = challenge;
            // Cached even when the response ends up Forbidden, replacing any earlier challenge.
            this.cachedChallenge = challenge;
            if (challenge.PinOriginator == PinOriginator.Agent)
            {
                bool? result = this.GenerateClientSecret?.Invoke(this, new GenerateClientSecretEventArgs(sessionHandle, moduleId));
                if (result != true)
                {
                    Logger.LogCritical(nameof(Authenticator), nameof(CreatePinChallengeRequest), "Failed To Generate Client Secret!");
                    resp.ResponseCode = AuthenticationResponseCode.Forbidden;   //Forbidden
                }
            }

            return resp;
        }

        private async Task<ModalDialogResponse> NotifyUserAsync(
            ushort moduleId,
            UserNotificationType userNotificationType,
            Action<UserNotificationType> alertNotifcationType)
        {
            // The callback runs synchronously on the caller's thread before the prompt is raised.
            alertNotifcationType.Invoke(userNotificationType);
            return await Task.Run<ModalDialogResponse>(() =>
            {
                try
                {
                    Logger.LogInformation(nameof(Authenticator), nameof(NotifyUserAsync), $"UserNotificationType : {Enum.GetName(typeof(UserNotificationType), userNotificationType)}");

                    // A missing or throwing handler yields None, and each caller in
                    // AuthenticateAsync decides what None means.
                    return UserPrompt?.Invoke(this, new UserPromptEventArgs(moduleId, userNotificationType)) ?? ModalDialogResponse.None;
                }
                catch (Exception ex)
                {
                    Logger.LogError(nameof(Authenticator), nameof(NotifyUserAsync), ex);
                    return ModalDialogResponse.None;
                }
            }).SuppressContextFlow();
        }

        /// <summary>
        /// Fire-and-forget: the caller goes on at once, and handler exceptions are caught and
        /// logged on the worker thread.
        /// </summary>
        private async void NotifySessionAuthenticated()
        {
            await Task.Run(() =>
            {
                try
                {
                    SessionAuthenticated?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Logger.LogError(nameof(Authenticator), nameof(NotifySessionAuthenticated), ex);
                }
            }).SuppressContextFlow();
        }

        /// <summary>
        /// Reads DeviceSKU from the session info of the platform object behind DeviceMode.Instance.
        /// </summary>
        public int GetDeviceSku()
        {
            return DeviceMode.Instance.GetDesktopSessionInfo().DeviceSKU;
        }
    }
}
