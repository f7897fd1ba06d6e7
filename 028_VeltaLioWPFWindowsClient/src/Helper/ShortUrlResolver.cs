using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace VeltaLio.WPF.WindowsClient.Helper
{
    /// <summary>
    /// Resolver class for short url
    /// </summary>
    public static class ShortUrlResolver
    {
        /// <summary>
        /// resolves the url
        /// </summary>
        /// <param name="requestUrl">requestUrl</param>
        /// <returns>resolved uri</returns>
        public static async Task<DynamicLinkParserResponse> ResolveUrl(string requestUrl)
        {
            var response = new DynamicLinkParserResponse();
            // do not follow redirects
            using (var httpClientHandler = new HttpClientHandler())
            {
                var client = new HttpClient(httpClientHandler);
                client.Timeout = TimeSpan.FromMinutes(1);
                try
                {
                    // With redirects off, the short link's Location header is read directly rather
                    // than followed.
                    httpClientHandler.AllowAutoRedirect = false;
                    var resp = await client.GetAsync(requestUrl);
                    // If the response has no Location header, uri is null and the next line
                    // throws. The catch rethrows that to the caller.
                    var uri = resp.Headers.Location;
                    response.AnchorUrl = uri.Scheme + Uri.SchemeDelimiter + uri.Host + GetPort(uri);
                    // This is a plain split on '/'. Any query string stays in the last segment,
                    // and a path with fewer than two segments throws.
                    var enrollmentParams = uri.PathAndQuery.Split('/');
                    response.EnrollmentId = enrollmentParams[enrollmentParams.Length - 1];
                    response.EnrollmentPin = enrollmentParams[enrollmentParams.Length - 2];
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    client.CancelPendingRequests();
                    client?.Dispose();
                }
            }

            return response;
        }

        private static string GetPort(Uri uri)
        {
            if (uri == null)
            {
                return string.Empty;
            }
            // Only a non-default port is appended, for example ":8443". Default ports give an
            // empty string.
            return !uri.IsDefaultPort ? ":" + uri.Port : string.Empty;
        }
    }

    /// <summary>
    /// short url response
    /// </summary>
    public class DynamicLinkParserResponse
    {
        /// <summary>Gets or sets the short URL.</summary>
        /// <value>The short URL.</value>
        public string ShortUrl { get; set; }

        /// <summary>
        /// Anchor URL (with port configuration if not default port)
        /// </summary>
        public string AnchorUrl { get; set; }

        /// <summary>
        /// Enrollment Unique Id  
        /// </summary>
        public string EnrollmentId { get; set; }

        /// <summary>
        /// Enrollment PIN
        /// </summary>
        public string EnrollmentPin { get; set; }
    }
}
