using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using VeltaLio.Auth;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Device;
using VeltaLio.Diagnostics;
using VeltaLio.Net;

namespace VeltaLio.Channels
{
    /// <summary>
    /// Client of the enrollment (Anchor) server. Each call is an XML POST to "{anchorUrl}/{operation}" and each reply
    /// carries a StatusCodes value. Enrollment proves the PIN by an HMAC over a fresh nonce and gets the device key back
    /// encrypted under a key drawn from the PIN. Every later call names the device uuid and carries its JSON payload
    /// encrypted with the device key (AES-256-CBC, a fresh IV each time) with an HMACSHA256 of IV and cipher text, and
    /// the reply comes back the same way. Failures are logged and give null, false or default values.
    /// </summary>
    public class AnchorClient : IAnchorClient
    {
        public Task<Tuple<string, int, int>> PreEnrollAsync(string anchorUrl, string deviceIdentifier, string altIdentifiers, byte pkoi, byte pkoid, int crypto, string bearerToken = null)
        {
            return RunAsync(nameof(PreEnrollAsync), async () =>
            {
                var headers = new Dictionary<string, string> { [CustomHttpHeaders.ApiVersionHeaderName] = CustomHttpHeaders.PreEnrollApiVersion };
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    headers[CustomHttpHeaders.Authorization] = "Bearer " + bearerToken;
                }

                var request = new XElement("Request",
                    new XElement("DeviceIdentifier", deviceIdentifier),
                    new XElement("AlternateIdentifiers", altIdentifiers),
                    new XElement("Pkoi", pkoi),
                    new XElement("Pkoid", pkoid),
                    new XElement("Crypto", crypto));
                var (reply, _) = await PostAsync(anchorUrl, "preenroll", request, null, headers).SuppressContextFlow();
                return reply == null ? null : Tuple.Create((string)reply.Element("Uuid"), (int)reply.Element("Pkoi"), (int)reply.Element("Pkoid"));
            });
        }

        public Task<Tuple<string, byte[], string>> EnrollAsync(string anchorUrl, string id, string pin, int crypto)
        {
            return RunAsync(nameof(EnrollAsync), async () =>
            {
                var nonce = CryptoService2.GenerateRandom();
                var proof = CryptoService2.ComputeHash(Encoding.UTF8.GetBytes($"{id}:{pin}"), nonce);
                var request = new XElement("Request",
                    new XElement("Id", id),
                    new XElement("Crypto", crypto),
                    new XElement("Nonce", Convert.ToBase64String(nonce)),
                    new XElement("Proof", Convert.ToBase64String(proof)));
                var (reply, _) = await PostAsync(anchorUrl, "enroll", request).SuppressContextFlow();
                if (reply == null)
                {
                    return null;
                }

                // Only the two sides that know the PIN can compute this key.
                var pinKey = CryptoService2.ComputeHash(Encoding.UTF8.GetBytes(pin ?? string.Empty), nonce);
                var key = CryptoService2.Decrypt(Convert.FromBase64String((string)reply.Element("Key")), pinKey, Convert.FromBase64String((string)reply.Element("Iv")));
                return Tuple.Create((string)reply.Element("Uuid"), key, (string)reply.Element("ServerAlias"));
            });
        }

        /// <summary>
        /// The device is the enrolled one in the settings store.
        /// </summary>
        public Task<Tuple<bool, byte, byte>> CertificateRequestAsync(string uri, int certFormat)
        {
            return RunAsync(nameof(CertificateRequestAsync), async () =>
            {
                var enrollment = new EnrollmentInfo();
                var (payload, _) = await CallAsync(uri, "certificate", enrollment.Uuid, enrollment.Key, enrollment.CryptoSuite, new JObject { ["certFormat"] = certFormat }).SuppressContextFlow();
                return payload == null ? null : Tuple.Create((bool)payload["enrolled"], (byte)payload["osState"], (byte)payload["certFormat"]);
            });
        }

        public Task<bool> UpdateDeviceInfoXmlAsync(string anchorUrl, string uuid, byte[] key, int crypto, string infoXml)
        {
            return RunAsync(nameof(UpdateDeviceInfoXmlAsync), async () =>
                (await CallAsync(anchorUrl, "deviceinfo", uuid, key, crypto, new JObject { ["info"] = infoXml }).SuppressContextFlow()).Payload != null);
        }

        public Task<bool> UpdateDeviceInfoXmlAsync_V2(string anchorUrl, string uuid, byte[] key, int crypto, string infoXml)
        {
            return RunAsync(nameof(UpdateDeviceInfoXmlAsync_V2), async () =>
                (await CallAsync(anchorUrl, "v2/deviceinfo", uuid, key, crypto, new JObject { ["info"] = infoXml }).SuppressContextFlow()).Payload != null);
        }

        /// <summary>
        /// Asks for the 2.0 response. The server's API version comes back in its api-version header; without one it is
        /// the default version, which has no security descriptor.
        /// </summary>
        public Task<(SessionHandleResponse, int)> GetSessionHandleAsync(string anchorUrl, string uuid, byte[] key, int crypto)
        {
            return RunAsync(nameof(GetSessionHandleAsync), async () =>
            {
                var (payload, headers) = await CallAsync(anchorUrl, "sessionhandle", uuid, key, crypto, new JObject(), SessionHandleVersion.RequestAcceptValue).SuppressContextFlow();
                if (payload == null)
                {
                    return ((SessionHandleResponse)null, 0);
                }

                var apiVersion = SessionHandleVersion.DefaultApiResponseVersionValue;
                if (headers != null && headers.TryGetValue(CustomHttpHeaders.ApiVersionHeaderName, out var value))
                {
                    apiVersion = (int)double.Parse(value, CultureInfo.InvariantCulture);
                }

                return (payload.ToObject<SessionHandleResponse>(), apiVersion);
            });
        }

        public Task<bool> UnEnrollAsync(string anchorUrl, string uuid, byte[] key, int crypto)
        {
            return RunAsync(nameof(UnEnrollAsync), async () =>
                (await CallAsync(anchorUrl, "unenroll", uuid, key, crypto, new JObject()).SuppressContextFlow()).Payload != null);
        }

        /// <summary>
        /// Gives (the server answered, the enrollment is valid); a server that no longer knows the device answers with
        /// an error status, which reads as not valid.
        /// </summary>
        public Task<(bool, bool)> IsEnrollmentValidAsync(string anchorUrl, string uuid, byte[] key, int crypto)
        {
            return RunAsync(nameof(IsEnrollmentValidAsync), async () =>
            {
                var (payload, headers) = await CallAsync(anchorUrl, "validity", uuid, key, crypto, new JObject()).SuppressContextFlow();
                return (headers != null, payload != null && (bool)payload["valid"]);
            });
        }

        Task<bool> IAnchorClient.SetSessionAuthTokenAsync(string anchorUrl, string uuid, byte[] key, int crypto, string authCode, int moduleID, string sessionHandle)
        {
            return SetSessionAuthTokenAsync(anchorUrl, uuid, key, crypto, authCode, moduleID, sessionHandle);
        }

        /// <summary>
        /// Hands the session's PIN to the server, which gives it to the technician. It needs nothing but its
        /// arguments, so it can also be called on the class.
        /// </summary>
        public static Task<bool> SetSessionAuthTokenAsync(string anchorUrl, string uuid, byte[] key, int crypto, string authCode, int moduleID, string sessionHandle)
        {
            return RunAsync(nameof(SetSessionAuthTokenAsync), async () =>
            {
                var payload = new JObject { ["authCode"] = authCode, ["moduleId"] = moduleID, ["sessionHandle"] = sessionHandle };
                return (await CallAsync(anchorUrl, "sessionauthtoken", uuid, key, crypto, payload).SuppressContextFlow()).Payload != null;
            });
        }

        private static async Task<T> RunAsync<T>(string operation, Func<Task<T>> call)
        {
            try
            {
                return await call().SuppressContextFlow();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(AnchorClient), operation, ex);
                return default(T);
            }
        }

        /// <summary>
        /// A call for the enrolled device. The payload is null when the server refused the call or the reply did not
        /// verify; the headers are null when no reply came.
        /// </summary>
        private static async Task<(JObject Payload, Dictionary<string, string> Headers)> CallAsync(string anchorUrl, string operation, string uuid, byte[] key, int crypto, JObject payload, string accept = null)
        {
            var iv = CryptoService2.GenerateRandom();
            var data = CryptoService2.Encrypt(Encoding.UTF8.GetBytes(payload.ToString()), key, iv);
            var request = new XElement("Request",
                new XElement("Uuid", uuid),
                new XElement("Crypto", crypto),
                new XElement("Iv", Convert.ToBase64String(iv)),
                new XElement("Data", Convert.ToBase64String(data)),
                new XElement("Hash", Convert.ToBase64String(CryptoService2.ComputeHash(iv.Concat(data).ToArray(), key))));
            var (reply, headers) = await PostAsync(anchorUrl, operation, request, accept).SuppressContextFlow();
            if (reply == null)
            {
                return (null, headers);
            }

            iv = Convert.FromBase64String((string)reply.Element("Iv"));
            data = Convert.FromBase64String((string)reply.Element("Data"));
            if (!CryptoService2.VerifyHash(iv.Concat(data).ToArray(), Convert.FromBase64String((string)reply.Element("Hash")), key))
            {
                Logger.LogError(nameof(AnchorClient), operation, "Reply hash does not verify");
                return (null, headers);
            }

            return (JObject.Parse(Encoding.UTF8.GetString(CryptoService2.Decrypt(data, key, iv))), headers);
        }

        /// <summary>
        /// The reply is null unless the server answered with StatusCodes.OK; the headers are null when no reply came.
        /// </summary>
        private static async Task<(XElement Reply, Dictionary<string, string> Headers)> PostAsync(string anchorUrl, string operation, XElement request, string accept = null, Dictionary<string, string> headers = null)
        {
            var url = $"{anchorUrl?.TrimEnd('/')}/{operation}";
            var (content, responseHeaders) = await Http.PostAsync(url, request.ToString(), accept, Http.ContentTypes.Xml, false, headers).SuppressContextFlow();
            if (string.IsNullOrEmpty(content))
            {
                return (null, null);
            }

            var reply = XElement.Parse(content);
            var status = (uint)reply.Element("Status");
            if (!StatusCodes.IsOk(status))
            {
                Logger.LogWarning(nameof(AnchorClient), operation, $"Status: {StatusCodes.GetCode(status)}, Error: {StatusCodes.IsError(status)}");
                return (null, responseHeaders);
            }

            return (reply, responseHeaders);
        }
    }
}
