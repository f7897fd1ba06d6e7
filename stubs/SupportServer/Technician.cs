// Stand-in for the technician's console on the support server: it asks the device for tools,
// answers their PIN challenge with the PIN it is given, sends bearer messages that the project's
// message classes build, chats, queries and disconnects, and prints what comes back, decoded by
// the tools' own bearer message processors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VeltaLio;
using VeltaLio.Auth;
using VeltaLio.Security;
using VeltaLio.Tools;
using VeltaLio.Tools.FileManager.BearerMessages;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.Messages.GetMessage;
using VeltaLio.Tools.Reachability;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteShell.BearerMessages;

namespace VeltaLio.Stubs.SupportServer
{
    public class Technician
    {
        public const int ReplyTimeout = 60000;
        private readonly SessionServer server;
        private readonly List<Waiter> waiters = new List<Waiter>();

        public Technician(SessionServer server)
        {
            this.server = server;
            server.SignalReceived += OnSignalReceived;
            server.BearerReceived += OnBearerReceived;
        }

        /// <summary>
        /// Gives the PIN for a challenge, or null to give up.
        /// </summary>
        public Func<PinChallengeRequest, string> PinSource { get; set; }

        /// <summary>
        /// The console's end of a tool: the client-tool id with the device tool's low byte.
        /// </summary>
        public static ushort ConsoleModule(ushort moduleId) => (ushort)(0x4100 + (byte)moduleId);

        /// <summary>
        /// Asks for a tool and answers its PIN challenges; returns the device's ACK or NAK of the
        /// request, the challenge given up on, or null on timeout.
        /// </summary>
        public async Task<SignalMessage> RequestToolAsync(ushort moduleId, bool bearerLink = false)
        {
            var origin = ConsoleModule(moduleId);
            var request = new SignalMessage { SignalCode = SignalCode.TOOL_SVC_REQ, Source = origin, Destination = (ushort)ModuleId.DeviceConnector };
            request.AddParameter(new SignalMessage.SignalParameter<UINT_16>("MODULEID", moduleId));
            request.AddParameter(new SignalMessage.SignalParameter<UINT_8>("VERSION", 1));
            request.AddParameter(new SignalMessage.SignalParameter<UINT_16>("ORIGINMODID", origin));
            request.AddParameter(new SignalMessage.SignalParameter<UINT_8>("BearerLinkRequired", (byte)(bearerLink ? 1 : 0)));
            Func<SignalMessage, bool> isAnswer = m =>
                (m.RefSequenceNumber == request.SequenceNumber && (m.SignalCode == SignalCode.ACK || m.SignalCode == SignalCode.NAK)) ||
                (m.SignalCode == SignalCode.ALERT && m.Source == moduleId && m.ContainsParameter("AUTHENTICATE"));

            var answer = Wait<SignalMessage>(isAnswer);
            await server.SendAsync(request);
            while (true)
            {
                var reply = await answer;
                if (reply == null || reply.SignalCode != SignalCode.ALERT)
                    return reply;

                var encoding = reply.GetParameter<STRING_UNICODE>("PAYLOADENCODING").Value.Data;
                var challenge = new AuthenticationResponse();
                challenge.DeserializeMessage(reply.GetParameter<STRING_UNICODE>("AUTHENTICATE").Value.Data, encoding,
                    reply.GetParameter<ARRAY_RAWBYTE>("PAYLOAD").Value.Data);
                var pin = PinSource?.Invoke(challenge.AuthMessage);
                if (pin == null)
                    return reply;

                var response = new AuthenticationRequest(null, encoding, null);
                response.AuthMessage = new PinChallengeResponse
                {
                    ReferenceId = challenge.AuthMessage.Id,
                    Hash = Convert.ToBase64String(CryptoService.ComputeHash(challenge.AuthMessage.Hmac, Encoding.ASCII.GetBytes(pin),
                        Convert.FromBase64String(challenge.AuthMessage.Nonce)))
                };
                var auth = new SignalMessage { SignalCode = SignalCode.AUTH, Source = origin, Destination = moduleId };
                auth.AddParameter(new SignalMessage.SignalParameter<STRING_UNICODE>("AUTHENTICATE", PinChallengeResponse.ReferenceName));
                auth.AddParameter(new SignalMessage.SignalParameter<STRING_UNICODE>("PAYLOADENCODING", encoding));
                auth.AddParameter(new SignalMessage.SignalParameter<ARRAY_RAWBYTE>("PAYLOAD", response.SerializeMessage()));
                answer = Wait<SignalMessage>(isAnswer);
                await server.SendAsync(auth);
            }
        }

        /// <summary>
        /// Sends a bearer message to a tool and returns the next response the tool sends, decoded.
        /// </summary>
        public async Task<BearerMessage> SendAsync(ushort moduleId, BearerMessage message)
        {
            // A post has no response to wait for.
            if (message.MessageType != BearerMsgType.REQUEST)
            {
                await server.SendBearerAsync(moduleId, ConsoleModule(moduleId), message.GetBytes());
                return null;
            }
            var reply = Wait<Tuple<ushort, BearerMessage>>(b => b.Item1 == moduleId && b.Item2.MessageType == BearerMsgType.RESPONSE);
            await server.SendBearerAsync(moduleId, ConsoleModule(moduleId), message.GetBytes());
            return (await reply)?.Item2;
        }

        public Task<SignalMessage> CloseToolAsync(ushort moduleId)
        {
            var request = new SignalMessage { SignalCode = SignalCode.TOOL_SVC_DISCONNECT, Source = ConsoleModule(moduleId), Destination = (ushort)ModuleId.DeviceConnector };
            request.AddParameter(new SignalMessage.SignalParameter<UINT_16>("MODULEID", moduleId));
            return RequestAsync(request);
        }

        public Task<SignalMessage> ChatAsync(string text)
        {
            var chat = new SignalMessage { SignalCode = SignalCode.SESSION_CHAT, Source = (ushort)SignalModuleId.CONTROLLER, Destination = (ushort)ModuleId.DeviceConnector };
            chat.AddParameter(new SignalMessage.SignalParameter<UINT_16>("FROM", (ushort)SignalModuleId.CONTROLLER_OPERATOR));
            chat.AddParameter(new SignalMessage.SignalParameter<UINT_16>("TO", (ushort)SignalModuleId.SESSION));
            chat.AddParameter(new SignalMessage.SignalParameter<UINT_16>("MESSAGE_TYPE", (ushort)ChatType.Plaintext));
            chat.AddParameter(new SignalMessage.SignalParameter<STRING_UNICODE>("MESSAGE_ID", Guid.NewGuid().ToString()));
            chat.AddParameter(new SignalMessage.SignalParameter<ARRAY_RAWBYTE>("PAYLOAD", Encoding.UTF8.GetBytes(text)));
            var ack = Wait<SignalMessage>(m => m.SignalCode == SignalCode.MESSAGE && m.GetParameter<STRING_UNICODE>("MESSAGE_ID")?.Value.Data == chat.GetParameter<STRING_UNICODE>("MESSAGE_ID").Value.Data);
            return server.SendAsync(chat).ContinueWith(t => ack).Unwrap();
        }

        public Task<SignalMessage> QueryAsync(params string[] nodes)
        {
            var query = new Query { ReferenceId = Guid.NewGuid().ToString() };
            query.Nodes.AddRange(nodes.Select(n => new QueryNode { Name = n, QueryType = (int)QueryType.GET }));
            var get = new SignalMessage { SignalCode = SignalCode.GET, Source = (ushort)ModuleId.ServerConnector, Destination = (ushort)ModuleId.DeviceConnector };
            get.AddParameter(new SignalMessage.SignalParameter<STRING_UNICODE>("QUERY", JsonConvert.SerializeObject(query)));
            return RequestAsync(get);
        }

        public Task<SignalMessage> DisconnectAsync()
        {
            return RequestAsync(new SignalMessage { SignalCode = SignalCode.PEER_DISCONNECT, Source = (ushort)ModuleId.ServerConnector, Destination = (ushort)ModuleId.DeviceConnector });
        }

        private Task<SignalMessage> RequestAsync(SignalMessage request)
        {
            var reply = Wait<SignalMessage>(m => m.RefSequenceNumber == request.SequenceNumber);
            return server.SendAsync(request).ContinueWith(t => reply).Unwrap();
        }

        /// <summary>
        /// Runs one console command; see Program for the list.
        /// </summary>
        public async Task RunAsync(string line)
        {
            var words = Split(line);
            if (words.Count == 0)
                return;
            switch (words[0])
            {
                case "tool":
                    Print("tool", await RequestToolAsync(ParseModule(words[1]), words.Contains("bearer")));
                    break;
                case "send":
                    var moduleId = ParseModule(words[1]);
                    Print("reply", await SendAsync(moduleId, Build(moduleId, words[2], words.Skip(3))));
                    break;
                case "close":
                    Print("close", await CloseToolAsync(ParseModule(words[1])));
                    break;
                case "chat":
                    Print("chat", await ChatAsync(string.Join(" ", words.Skip(1))));
                    break;
                case "query":
                    Print("query", await QueryAsync("Assist.Device.Information", "Assist.Device.Capabilities"));
                    break;
                case "bye":
                    Print("bye", await DisconnectAsync());
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        /// <summary>
        /// A bearer message of the tool's message classes by class name, with properties set from
        /// Name=value words (byte[] values: @file or base64; file lists: paths separated by ',', folders ending in '/').
        /// A name may reach into a property (DisplaySetting.FeatureName=...); a name that is a method
        /// (AddKey=72,73) is called once for each value given, separated by ','.
        /// </summary>
        public static BearerMessage Build(ushort moduleId, string className, IEnumerable<string> assignments)
        {
            var ns = CreateProcessor(moduleId).GetType().Namespace;
            var type = typeof(BearerMessage).Assembly.GetTypes().First(t => t.Name == className && t.Namespace == ns && typeof(BearerMessage).IsAssignableFrom(t));
            var message = (BearerMessage)Activator.CreateInstance(type, true);
            foreach (var assignment in assignments)
            {
                var pair = assignment.Split(new[] { '=' }, 2);
                var path = pair[0].Split('.');
                object target = message;
                foreach (var name in path.Take(path.Length - 1))
                    target = target.GetType().GetProperty(name).GetValue(target);
                var property = target.GetType().GetProperty(path.Last());
                if (property == null)
                {
                    var method = target.GetType().GetMethod(path.Last());
                    foreach (var value in pair[1].Split(','))
                        method.Invoke(target, new[] { Parse(method.GetParameters()[0].ParameterType, value) });
                    continue;
                }
                property.SetValue(target, Parse(property.PropertyType, pair[1]));
            }
            return message;
        }

        private static object Parse(Type type, string text)
        {
            if (type == typeof(byte[]))
                return text.StartsWith("@") ? File.ReadAllBytes(text.Substring(1)) : Convert.FromBase64String(text);
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(List<_File>))
                return text.Split(',').Select(p => new _File { Name = p.TrimEnd('/'), FileType = p.EndsWith("/") ? FileTypeEnum.Folder : FileTypeEnum.File }).ToList();
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        public static IBearerMessageProcessor CreateProcessor(ushort moduleId)
        {
            switch (moduleId)
            {
                case (ushort)ToolIdentifier.FileManager:
                    return new FileManagerBearerMessageProcessor();
                case (ushort)ToolIdentifier.RemoteShell:
                    return new RemoteShellBearerMessageProcessor();
                case (ushort)ToolIdentifier.RemoteControl:
                    return new RemoteControlBearerMessageProcessor();
                default:
                    throw new ArgumentException($"No message classes for module {moduleId:X}");
            }
        }

        private static BearerMessage Decode(ushort moduleId, byte[] data)
        {
            try
            {
                return CreateProcessor(moduleId).ProcessMessage(data);
            }
            catch (Exception e)
            {
                Console.WriteLine($"[tool {moduleId:X}] {data.Length} bytes: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// The next signal or decoded bearer message (module id, message) that matches, or null
        /// after the reply timeout.
        /// </summary>
        private async Task<T> Wait<T>(Func<T, bool> match) where T : class
        {
            var waiter = new Waiter { Match = m => m is T t && match(t), Completion = new TaskCompletionSource<object>() };
            lock (waiters)
                waiters.Add(waiter);
            _ = Task.Delay(ReplyTimeout).ContinueWith(t => Complete(waiter, null));
            return (T)await waiter.Completion.Task;
        }

        private void Complete(Waiter waiter, object message)
        {
            lock (waiters)
                waiters.Remove(waiter);
            waiter.Completion.TrySetResult(message);
        }

        private void Deliver(object message)
        {
            Waiter[] matching;
            lock (waiters)
                matching = waiters.Where(w => w.Match(message)).ToArray();
            foreach (var waiter in matching)
                Complete(waiter, message);
        }

        private void OnSignalReceived(SignalMessage message)
        {
            // A chat's text (UTF-8) is shown after the message, as the console shows it to the technician.
            var chat = message.SignalCode == SignalCode.MESSAGE ? message.GetParameter<ARRAY_RAWBYTE>("PAYLOAD")?.Value.Data : null;
            if (message.SignalCode != SignalCode.BoS)
                Console.WriteLine("[device] " + message + (chat == null ? "" : ", text: " + Encoding.UTF8.GetString(chat)));
            Deliver(message);
        }

        private void OnBearerReceived(ushort moduleId, byte[] data)
        {
            var message = Decode(moduleId, data);
            if (message is ImageFramePost frame)
            {
                SaveFrame(moduleId, frame);
                return;
            }
            Print($"tool {moduleId:X}", message);
            if (message != null)
                Deliver(Tuple.Create(moduleId, message));
        }

        /// <summary>
        /// Folder where the frames of a streamed display are saved, as &lt;display&gt;-&lt;frame&gt;.png.
        /// </summary>
        public string FramesFolder { get; set; } = "frames";

        /// <summary>
        /// Saves a streamed frame and acknowledges it, as the console's viewer does.
        /// </summary>
        private void SaveFrame(ushort moduleId, ImageFramePost frame)
        {
            Directory.CreateDirectory(FramesFolder);
            var path = Path.Combine(FramesFolder, $"{frame.DisplayId}-{frame.FrameId:D5}.{frame.Encoding.ToString().ToLowerInvariant()}");
            File.WriteAllBytes(path, frame.Image ?? new byte[0]);
            Console.WriteLine($"[tool {moduleId:X}] ImageFramePost {frame.Width}x{frame.Height} saved to {path}");
            _ = server.SendBearerAsync(moduleId, ConsoleModule(moduleId), new ImageFramePostAck { FrameId = frame.FrameId, DisplayId = frame.DisplayId }.GetBytes());
        }

        private static void Print(string what, object message)
        {
            if (message is BearerMessage bearer)
                Console.WriteLine($"[{what}] {bearer.GetType().Name} " + JsonConvert.SerializeObject(bearer,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, Error = (s, e) => e.ErrorContext.Handled = true }));
            else
                Console.WriteLine($"[{what}] " + (message?.ToString() ?? "no reply"));
        }

        private static ushort ParseModule(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ushort.Parse(text.Substring(2), NumberStyles.HexNumber)
                : (ushort)Enum.Parse(typeof(ToolIdentifier), text, true);
        }

        /// <summary>
        /// Words separated by blanks; double quotes keep blanks inside a word.
        /// </summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            var quoted = false;
            foreach (var c in line + " ")
            {
                if (c == '"')
                    quoted = !quoted;
                else if (c == ' ' && !quoted)
                {
                    if (word.Length > 0)
                        words.Add(word.ToString());
                    word.Clear();
                }
                else
                    word.Append(c);
            }
            return words;
        }

        private class Waiter
        {
            public Func<object, bool> Match;
            public TaskCompletionSource<object> Completion;
        }
    }
}
