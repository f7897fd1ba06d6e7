using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VeltaLio.WPF.WindowsClient.Helper;
using Xunit;

namespace VeltaLio.Tests.Wpf
{
    public class ShortUrlResolverTests
    {
        [Fact]
        public async Task ShortLinkGivesAnchorPinAndIdFromItsRedirect()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var serve = Task.Run(async () =>
                {
                    var context = await listener.GetContextAsync();
                    context.Response.StatusCode = 302;
                    context.Response.RedirectLocation = "https://anchor.test:8443/enroll/4711/device-42";
                    context.Response.Close();
                });

                var result = await ShortUrlResolver.ResolveUrl($"http://127.0.0.1:{port}/s/abc");
                await serve;

                Assert.Equal("https://anchor.test:8443", result.AnchorUrl);
                Assert.Equal("4711", result.EnrollmentPin);
                Assert.Equal("device-42", result.EnrollmentId);
            }
        }
    }
}
