// Stand-in for the enrollment ("anchor") server that the agent's AnchorClient (006) talks to: HTTP on 127.0.0.1, the
// same XML requests and replies. It keeps in memory the enrollments it was given (id and PIN), the enrolled devices
// with their keys (an unenrolled one's kept to tell it so), the device information they send, the session handles it issues and the session PINs the devices
// set, and answers each call from that state. The access list it sends with a session handle is the one it was started
// with; without one it answers as a server of the default API version, which sends none. A session handle points at
// its support server (stubs/SupportServer), which takes the agent's session link.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using VeltaLio.Auth.SecurityDescriptor;
using VeltaLio.Channels;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Security;
using VeltaLio.Stubs.SupportServer;

namespace VeltaLio.Stubs.AnchorServer
{
    public class AnchorServer : IDisposable
    {
        private const uint ErrorStatus = 0x40048000;
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> enrollments = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Device> devices = new ConcurrentDictionary<string, Device>();
        private readonly ConcurrentDictionary<string, Device> unenrolled = new ConcurrentDictionary<string, Device>();
        private readonly List<AccessControlEntry> accessControlList;

        /// <summary>
        /// A session PIN a device set: session handle, module id, PIN.
        /// </summary>
        public event Action<string, int, string> SessionAuthTokenSet;

        public AnchorServer(int port = 0, IEnumerable<string> accessControlNames = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            accessControlList = accessControlNames?.Select(name => new AccessControlEntry(name, SecurityDisposition.InheritedAuthentication, AccessMasks.All)).ToList() ?? new List<AccessControlEntry>();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = ServeAsync();
        }

        public string Url { get; }

        public SessionServer Sessions { get; } = new SessionServer();

        public IEnumerable<Device> Devices => devices.Values;

        /// <summary>
        /// An enrollment a device may take with this id and PIN.
        /// </summary>
        public void AddEnrollment(string id, string pin)
        {
            enrollments[id] = pin;
        }

        public void Dispose()
        {
            listener.Close();
            Sessions.Dispose();
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var reply = new XElement("Response");
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var request = XElement.Parse(body);
                var operation = context.Request.Url.AbsolutePath.TrimEnd('/').Split('/').Last();
                var status = operation == "preenroll" ? PreEnroll(context.Request, request, reply)
                    : operation == "enroll" ? Enroll(request, reply)
                    : Call(context, operation, request, reply);
                reply.AddFirst(new XElement("Status", status));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("anchor: " + e.Message);
                reply.RemoveNodes();
                reply.Add(new XElement("Status", ErrorStatus | 400));
            }

            var bytes = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = "text/xml";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// A device with an identity token asks for an enrollment: its id is the new uuid and its PIN is the token.
        /// </summary>
        private uint PreEnroll(HttpListenerRequest http, XElement request, XElement reply)
        {
            var authorization = http.Headers[CustomHttpHeaders.Authorization];
            if (http.Headers[CustomHttpHeaders.ApiVersionHeaderName] != CustomHttpHeaders.PreEnrollApiVersion)
                return ErrorStatus | 400;
            if (authorization == null || !authorization.StartsWith("Bearer ") || authorization.Length == "Bearer ".Length)
                return ErrorStatus | 401;

            var uuid = Guid.NewGuid().ToString();
            AddEnrollment(uuid, authorization.Substring("Bearer ".Length));
            reply.Add(new XElement("Uuid", uuid), request.Element("Pkoi"), request.Element("Pkoid"));
            return StatusCodes.OK;
        }

        /// <summary>
        /// The device proves the PIN of its enrollment and gets a new uuid and key, the key encrypted under the HMAC of
        /// the PIN keyed by the device's nonce.
        /// </summary>
        private uint Enroll(XElement request, XElement reply)
        {
            var id = (string)request.Element("Id");
            var nonce = Convert.FromBase64String((string)request.Element("Nonce"));
            if (id == null || !enrollments.TryGetValue(id, out var pin) ||
                !CryptoService.VerifyHash("HMACSHA256", Encoding.UTF8.GetBytes($"{id}:{pin}"), Convert.FromBase64String((string)request.Element("Proof")), nonce))
                return ErrorStatus | 401;

            var device = new Device { Uuid = Guid.NewGuid().ToString(), Key = CryptoService.GenerateRandom(32), EnrollmentId = id };
            devices[device.Uuid] = device;
            var iv = CryptoService.GenerateRandom(16);
            var pinKey = CryptoService.ComputeHash("HMACSHA256", Encoding.UTF8.GetBytes(pin), nonce);
            reply.Add(new XElement("Uuid", device.Uuid),
                new XElement("Iv", Convert.ToBase64String(iv)),
                new XElement("Key", Convert.ToBase64String(CryptoService.Encrypt("Aes", System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, device.Key, pinKey, iv))),
                new XElement("ServerAlias", new Uri(Url).Authority));
            Console.WriteLine($"anchor: enrolled {device.Uuid} (enrollment {id})");
            return StatusCodes.OK;
        }

        /// <summary>
        /// A call of an enrolled device: its payload is opened with the device key and the answer sealed with it.
        /// </summary>
        private uint Call(HttpListenerContext context, string operation, XElement request, XElement reply)
        {
            var uuid = (string)request.Element("Uuid");
            // An unenrolled device may still ask whether it is enrolled or valid, and hears that it is not.
            if (uuid == null || !devices.TryGetValue(uuid, out var device) && !((operation == "validity" || operation == "certificate") && unenrolled.TryGetValue(uuid, out device)))
                return ErrorStatus | 404;

            var iv = Convert.FromBase64String((string)request.Element("Iv"));
            var data = Convert.FromBase64String((string)request.Element("Data"));
            if (!CryptoService.VerifyHash("HMACSHA256", iv.Concat(data).ToArray(), Convert.FromBase64String((string)request.Element("Hash")), device.Key))
                return ErrorStatus | 401;

            var payload = JObject.Parse(Encoding.UTF8.GetString(Decrypt(data, device.Key, iv)));
            var answer = new JObject();
            switch (operation)
            {
                case "certificate":
                    device.CertFormat = (int)payload["certFormat"];
                    answer["enrolled"] = devices.ContainsKey(uuid);
                    answer["osState"] = device.InfoXml == null ? 0 : 1;
                    answer["certFormat"] = device.CertFormat;
                    break;
                case "deviceinfo":
                    device.InfoXml = (string)payload["info"];
                    device.InfoVersion = context.Request.Url.AbsolutePath.Contains("/v2/") ? 2 : 1;
                    break;
                case "sessionhandle":
                    var handle = Sessions.CreateHandle();
                    device.SessionHandles.Add(handle);
                    var response = new SessionHandleResponse { Handle = handle };
                    // The 2.0 answer (with its access list) goes only to a device that asks for it.
                    if (accessControlList != null && (context.Request.AcceptTypes ?? new string[0]).Any(type => type.Replace(" ", "").Contains("v=2.0")))
                    {
                        context.Response.Headers[CustomHttpHeaders.ApiVersionHeaderName] = "2.0";
                        response.SecurityDescriptorInfo = new SecurityDescriptor { AccessControlList = accessControlList };
                    }
                    answer = JObject.FromObject(response);
                    break;
                case "sessionauthtoken":
                    var sessionHandle = (string)payload["sessionHandle"];
                    if (!device.SessionHandles.Contains(sessionHandle))
                        return ErrorStatus | 404;
                    var moduleId = (int)payload["moduleId"];
                    device.AuthCodes[$"{sessionHandle}/{moduleId}"] = (string)payload["authCode"];
                    SessionAuthTokenSet?.Invoke(sessionHandle, moduleId, (string)payload["authCode"]);
                    break;
                case "unenroll":
                    devices.TryRemove(uuid, out _);
                    unenrolled[uuid] = device;
                    Console.WriteLine($"anchor: unenrolled {uuid}");
                    break;
                case "validity":
                    answer["valid"] = devices.ContainsKey(uuid);
                    break;
                default:
                    return ErrorStatus | 404;
            }

            var replyIv = CryptoService.GenerateRandom(16);
            var replyData = CryptoService.Encrypt("Aes", System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, Encoding.UTF8.GetBytes(answer.ToString()), device.Key, replyIv);
            reply.Add(new XElement("Iv", Convert.ToBase64String(replyIv)),
                new XElement("Data", Convert.ToBase64String(replyData)),
                new XElement("Hash", Convert.ToBase64String(CryptoService.ComputeHash("HMACSHA256", replyIv.Concat(replyData).ToArray(), device.Key))));
            return StatusCodes.OK;
        }

        private static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            return CryptoService.Decrypt("Aes", System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7, data, key, iv);
        }

        public class Device
        {
            public string Uuid { get; set; }
            public byte[] Key { get; set; }
            public string EnrollmentId { get; set; }
            public string InfoXml { get; set; }
            public int InfoVersion { get; set; }
            public int CertFormat { get; set; }
            public ConcurrentBag<string> SessionHandles { get; } = new ConcurrentBag<string>();
            public ConcurrentDictionary<string, string> AuthCodes { get; } = new ConcurrentDictionary<string, string>();
        }
    }
}
