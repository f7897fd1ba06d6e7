using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Auth;
using VeltaLio.Auth.SecurityDescriptor;
using VeltaLio.Diagnostics.Device;
using VeltaLio.Security;
using Xunit;

namespace VeltaLio.Tests.Config
{
    public class AuthTests : ConfigTest
    {
        private const ushort FileManager = 0x8006;

        /// <summary>
        /// Linux forces an attended request unattended; the agent then makes the PIN (the handler 002 subscribes
        /// gives it to the server), and the technician's answer is checked against it.
        /// </summary>
        [Fact]
        public async Task UnattendedSessionNeedsTheAgentsPin()
        {
            GenerateClientSecretEventHandler makePin = (sender, e) => { AuthProperties.PIN = "4321"; return true; };
            Authenticator.Instance.GenerateClientSecret += makePin;
            try
            {
                var challenge = await Authenticator.Instance.AuthenticateAsync("handle-1", FileManager, ConnectionMode.Attended, null, _ => { });
                Assert.Equal(AuthenticationResponseCode.AuthNeeded, challenge.ResponseCode);
                Assert.Equal(PinOriginator.Agent, challenge.AuthMessage.PinOriginator);
                Assert.True(AuthProperties.GetIsUnAttendedMode());

                var refused = await Authenticator.Instance.AuthenticateAsync("handle-1", FileManager, ConnectionMode.Attended, Answer(challenge.AuthMessage, "1234"), _ => { });
                Assert.Equal(AuthenticationResponseCode.AuthNeeded, refused.ResponseCode);
                Assert.False(AuthProperties.GetIsInitialAuthenticationCompleted("handle-1", FileManager));

                var accepted = await Authenticator.Instance.AuthenticateAsync("handle-1", FileManager, ConnectionMode.Attended, Answer(refused.AuthMessage, "4321"), _ => { });
                Assert.Equal(AuthenticationResponseCode.Success, accepted.ResponseCode);
                Assert.True(AuthProperties.GetIsInitialAuthenticationCompleted("handle-1", FileManager));
            }
            finally
            {
                Authenticator.Instance.GenerateClientSecret -= makePin;
                AuthProperties.PIN = null;
            }
        }

        [Fact]
        public async Task CorporateDeviceUserCanRefuseTheSession()
        {
            UserPromptEventHandler<ushort> deny = (sender, mode) => ModalDialogResponse.Deny;
            Authenticator.Instance.EligibilityPrompt += deny;
            DeviceMode.Instance.DeviceOwnership = DeviceOwnershipType.CORPORATE_DEDICATED;
            try
            {
                var response = await Authenticator.Instance.AuthenticateAsync("handle-2", FileManager, ConnectionMode.UnAttended, null, _ => { });
                Assert.Equal(AuthenticationResponseCode.Forbidden, response.ResponseCode);
            }
            finally
            {
                Authenticator.Instance.EligibilityPrompt -= deny;
                DeviceMode.Instance.DeviceOwnership = DeviceOwnershipType.ANY;
            }
        }

        [Fact]
        public void RevokedConsentStaysRevokedAfterInitialAuthentication()
        {
            AuthProperties.SetIsUserConsented("handle-3", FileManager, true);
            AuthProperties.SetIsInitialAuthenticationCompleted("handle-3", FileManager);
            AuthProperties.SetIsUserConsented("handle-3", FileManager, false);

            Assert.False(AuthProperties.GetIsUserConsented("handle-3", FileManager));
        }

        [Fact]
        public void WindowsSessionWithoutAssignedAccessIsStored()
        {
            var mode = new DeviceModeWindows();

            mode.SetDesktopSessionInfo(new DesktopSessionInfo(1u, "sid", null, "user", true, false, true, true, false, 0, "Windows 11 Enterprise"));

            Assert.True(mode.IsKioskMode);
        }

        [Fact]
        public void IotEditionIsRecognisedUnderATurkishCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
                var mode = new DeviceModeWindows();
                mode.SetDesktopSessionInfo(new DesktopSessionInfo(1u, "sid", new MdmAssignedAccess(), "user", true, false, false, false, false, 0, "Windows 10 IoT Enterprise"));

                Assert.True(mode.IsOperatingSystemIotOrLtsc());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AccessListAllowsAndDeniesByName()
        {
            var service = SecurityDescriptorService.Instance;
            try
            {
                // A server of the default API version sends no access list: every feature stays on.
                service.SessionHandleApiVersion = 1;
                Assert.True(service.IsFeatureSupportedSecurityDescriptor(FeatureTypes.FileTransfer));

                service.SessionHandleApiVersion = 2;
                service.SecurityDescriptor = new SecurityDescriptor
                {
                    AccessControlList = new List<AccessControlEntry>
                    {
                        new AccessControlEntry("screenview", SecurityDisposition.InheritedAuthentication, AccessMasks.All),
                        new AccessControlEntry("FileTransfer", SecurityDisposition.AccessDenied, AccessMasks.All),
                    }
                };
                Assert.True(service.IsFeatureSupportedSecurityDescriptor(FeatureTypes.ScreenView));
                Assert.True(service.IsFeatureSupportedSecurityDescriptor(RemoteControlActions.ScreenView));
                Assert.False(service.IsFeatureSupportedSecurityDescriptor(FeatureTypes.FileTransfer));
                Assert.False(service.IsFeatureSupportedSecurityDescriptor(FeatureTypes.WindowSession));
            }
            finally
            {
                service.SessionHandleApiVersion = 0;
                service.SecurityDescriptor = null;
            }
        }

        /// <summary>
        /// The technician's answer as the protocol stack hands it in: a JSON PinChallengeResponse.
        /// </summary>
        private static AuthenticationRequest Answer(PinChallengeRequest challenge, string pin)
        {
            var response = new PinChallengeResponse
            {
                ReferenceId = challenge.Id,
                Hash = Convert.ToBase64String(CryptoService.ComputeHash(challenge.Hmac, Encoding.ASCII.GetBytes(pin), Convert.FromBase64String(challenge.Nonce)))
            };
            var payload = AuthMessageEncoding.Create(AuthMessageEncoding.JSON).Serialize(response);
            return new AuthenticationRequest(PinChallengeResponse.ReferenceName, AuthMessageEncoding.JSON, payload);
        }
    }
}
