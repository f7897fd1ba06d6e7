using System.Linq;
using System.Threading.Tasks;
using VeltaLio.Channels;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Device;
using VeltaLio.Stubs.AnchorServer;
using Xunit;

namespace VeltaLio.Tests.Config
{
    public class EnrollmentTests : ConfigTest
    {
        private static readonly ushort[] Tools = { 0x8006 };

        private static EnrollmentInfo NewEnrollment(AnchorServer server, string pin)
        {
            // As the agent stores a registration before it enrolls.
            return new EnrollmentInfo { AnchorUrl = server.Url, Id = "enrollment-1", Pin = pin, CryptoSuite = 2, TenantId = "tenant-1" };
        }

        [Fact]
        public async Task EnrollOpenSessionAndUnenroll()
        {
            using (var server = new AnchorServer(0, new[] { "ScreenView" }))
            {
                server.AddEnrollment("enrollment-1", "2468");
                var enrollment = NewEnrollment(server, "2468");
                var anchorClient = new AnchorClient();
                var enroller = new Enroller(enrollment, anchorClient);

                var result = await enroller.EnrollAsync(new EnrollmentRequest { DeviceIdentifier = "device-1" }, false, null, Tools);

                Assert.True(StatusCodes.IsOk(result.Item1));
                Assert.True(new EnrollmentInfo().IsEnrolled);
                Assert.Equal(server.Devices.Single().Uuid, enrollment.Uuid);
                Assert.Contains("<Tool>32774</Tool>", server.Devices.Single().InfoXml);
                Assert.True(await enroller.VerifyEnrollmentAsync());

                // A session handle comes with the server's access list, and the session PIN reaches the server.
                var (session, apiVersion) = await anchorClient.GetSessionHandleAsync(enrollment.AnchorUrl, enrollment.Uuid, enrollment.Key, enrollment.CryptoSuite);
                Assert.Equal(2, apiVersion);
                Assert.Equal("ScreenView", session.SecurityDescriptorInfo.AccessControlList.Single().Name);
                Assert.True(await AnchorClient.SetSessionAuthTokenAsync(enrollment.AnchorUrl, enrollment.Uuid, enrollment.Key, 4, "1357", 0x8006, session.Handle));
                Assert.Equal("1357", server.Devices.Single().AuthCodes.Values.Single());

                var uuid = enrollment.Uuid;
                var key = enrollment.Key;
                Assert.True(await enroller.UnEnrollAsync());
                Assert.False(enrollment.IsEnrolled);
                Assert.Empty(server.Devices);
                Assert.Equal((true, false), await anchorClient.IsEnrollmentValidAsync(server.Url, uuid, key, 2));
            }
        }

        [Fact]
        public async Task WrongEnrollmentPinIsRefused()
        {
            using (var server = new AnchorServer())
            {
                server.AddEnrollment("enrollment-1", "2468");
                var enrollment = NewEnrollment(server, "8642");

                var result = await new Enroller(enrollment, new AnchorClient()).EnrollAsync(new EnrollmentRequest(), false, null, Tools);

                Assert.False(StatusCodes.IsOk(result.Item1));
                Assert.False(enrollment.IsEnrolled);
                Assert.Empty(server.Devices);
            }
        }
    }
}
