// Stand-in for the support (session) server that the agent's ApListener connects to. It hands out
// session handles that point at its own TCP end point on 127.0.0.1, accepts the agent's signal
// link and bearer links, checks each link's AUTH against the handles it issued, opens the session
// (PEER_CONNECT_REQ) and passes everything else on to the technician's console (Technician.cs).
// Frames are FrameA with one message each; a one-byte payload 0 is a keep-alive.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio;
using VeltaLio.Net;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.Reachability;

namespace VeltaLio.Stubs.SupportServer
{
    public class SessionServer : IDisposable
    {
        public const ushort KeepAliveSeconds = 10;
        private readonly TcpListener listener;
        private readonly ConcurrentDictionary<string, bool> handles = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<ushort, Link> bearerLinks = new ConcurrentDictionary<ushort, Link>();
        private Link signalLink;

        /// <summary>
        /// Every signal the agent sends on the session, after the server's own handling.
        /// </summary>
        public event Action<SignalMessage> SignalReceived;

        /// <summary>
        /// A bearer message from a device tool (module id, whole message), by BoS or bearer link.
        /// </summary>
        public event Action<ushort, byte[]> BearerReceived;

        public SessionServer(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = AcceptAsync();
        }

        public int Port { get; }

        public bool IsSessionOpen { get; private set; }

        public string CreateHandle()
        {
            var handle = $"tcp://127.0.0.1:{Port}/{Guid.NewGuid():N}";
            handles[handle] = true;
            return handle;
        }

        public Task<bool> SendAsync(SignalMessage message)
        {
            return signalLink?.SendAsync(message.GetBytes()) ?? Task.FromResult(false);
        }

        /// <summary>
        /// Over the tool's bearer link when it has one, otherwise as BoS on the signal link.
        /// </summary>
        public Task<bool> SendBearerAsync(ushort moduleId, ushort sourceModuleId, byte[] message)
        {
            if (bearerLinks.TryGetValue(moduleId, out var link))
                return link.SendAsync(message);
            var bos = new SignalMessage { SignalCode = SignalCode.BoS, Source = sourceModuleId, Destination = moduleId };
            bos.AddParameter(new SignalMessage.SignalParameter<ARRAY_BYTE>("BOS", new ARRAY_BYTE { Data = message }));
            return SendAsync(bos);
        }

        private async Task AcceptAsync()
        {
            try
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    var link = new Link(client);
                    link.Received += data => OnFirstFrame(link, data);
                    link.Start();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// The first frame on a link must be its AUTH; it names the session and the link type.
        /// </summary>
        private void OnFirstFrame(Link link, byte[] data)
        {
            var auth = new SignalMessage();
            auth.Parse(data);
            var handle = auth.GetParameter<STRING_ASCII>("CONNECTIONIDENTIFIER")?.Value.Data;
            var linkType = auth.GetParameter<STRING_ASCII>("LINKTYPE")?.Value.Data;
            var moduleId = auth.GetParameter<UINT_16>("MODULEID")?.Value.Data ?? 0;
            var reply = SignalMessage.CreateResponseFrom(auth);
            if (auth.SignalCode != SignalCode.AUTH || handle == null || !handles.ContainsKey(handle))
            {
                Console.WriteLine($"[server] refused link: {auth}");
                reply.SignalCode = SignalCode.NAK;
                reply.AddParameter(new SignalMessage.SignalParameter<STRING_ASCII>("DESCRIPTION", "Unknown session handle"));
                _ = link.SendAsync(reply.GetBytes()).ContinueWith(t => link.Dispose());
                return;
            }

            reply.SignalCode = SignalCode.ACK;
            reply.AddParameter(new SignalMessage.SignalParameter<UINT_16>("LINKKEEPALIVE", KeepAliveSeconds));
            link.ClearReceived();
            link.Closed += () => OnLinkClosed(link, moduleId);
            if (linkType == "Bearer")
            {
                Console.WriteLine($"[server] bearer link for module {moduleId:X}");
                bearerLinks[moduleId] = link;
                link.Received += message => BearerReceived?.Invoke(moduleId, message);
                _ = link.SendAsync(reply.GetBytes());
                return;
            }

            Console.WriteLine($"[server] signal link for {handle}");
            Interlocked.Exchange(ref signalLink, link)?.Dispose();
            link.Received += OnSignalFrame;
            _ = OpenSessionAsync(link, reply);
        }

        /// <summary>
        /// The technician is always present here, so the peer connects as soon as the device's
        /// link is accepted.
        /// </summary>
        private async Task OpenSessionAsync(Link link, SignalMessage authAck)
        {
            await link.SendAsync(authAck.GetBytes());
            var peerConnect = new SignalMessage
            {
                SignalCode = SignalCode.PEER_CONNECT_REQ,
                Source = (ushort)ModuleId.ServerConnector,
                Destination = (ushort)ModuleId.DeviceConnector
            };
            peerConnect.AddParameter(new SignalMessage.SignalParameter<STRING_UNICODE>("SESSION_REQUEST_OPTIONS",
                "{\"admin\":{\"name\":\"Support Console\",\"email\":\"\",\"admin_uuid\":\"\"},\"device\":{\"friendly_name\":\"\"}}"));
            await link.SendAsync(peerConnect.GetBytes());
        }

        private void OnSignalFrame(byte[] data)
        {
            var message = new SignalMessage();
            message.Parse(data);
            if (message.SignalCode == SignalCode.ACK && message.ContainsParameter("DEV_AUDIT_ENABLED_TOOLS"))
            {
                IsSessionOpen = true;
                Console.WriteLine("[server] session open");
            }
            else if (message.SignalCode == SignalCode.BoS)
            {
                var bos = message.GetParameter<ARRAY_BYTE>("BOS");
                if (bos != null)
                    BearerReceived?.Invoke(message.Source, bos.Value.Data);
            }
            SignalReceived?.Invoke(message);
        }

        private void OnLinkClosed(Link link, ushort moduleId)
        {
            if (Interlocked.CompareExchange(ref signalLink, null, link) == link)
            {
                IsSessionOpen = false;
                Console.WriteLine("[server] signal link closed");
            }
            else if (bearerLinks.TryGetValue(moduleId, out var bearer) && bearer == link && bearerLinks.TryRemove(moduleId, out _))
            {
                Console.WriteLine($"[server] bearer link for module {moduleId:X} closed");
            }
        }

        public void Dispose()
        {
            listener.Stop();
            signalLink?.Dispose();
            foreach (var link in bearerLinks.Values)
                link.Dispose();
        }

        /// <summary>
        /// One accepted connection: FrameA frames in and out, keep-alives every period.
        /// </summary>
        private class Link : IDisposable
        {
            private static readonly byte[] KeepAlive = { 0 };
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            private readonly FrameA framer = new FrameA();
            private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
            private readonly Timer keepAliveTimer;
            private int closed;

            public event Action<byte[]> Received;
            public event Action Closed;

            public Link(TcpClient client)
            {
                this.client = client;
                stream = client.GetStream();
                framer.Deframed += (s, data) =>
                {
                    if (data.Length == 1 && data[0] == KeepAlive[0])
                        return;
                    try
                    {
                        Received?.Invoke(data);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"[server] bad frame: {e.Message}");
                    }
                };
                keepAliveTimer = new Timer(_ => SendAsync(KeepAlive), null, KeepAliveSeconds * 1000, KeepAliveSeconds * 1000);
            }

            public void ClearReceived()
            {
                Received = null;
            }

            public void Start()
            {
                _ = ReadAsync();
            }

            private async Task ReadAsync()
            {
                var buffer = new byte[65536];
                try
                {
                    int count;
                    while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        framer.Copy(buffer, 0, count);
                }
                catch (Exception)
                {
                }
                Dispose();
            }

            public async Task<bool> SendAsync(byte[] data)
            {
                var frame = framer.FrameIt(data);
                await writeLock.WaitAsync();
                try
                {
                    await stream.WriteAsync(frame, 0, frame.Length);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    writeLock.Release();
                }
            }

            public void Dispose()
            {
                if (Interlocked.Exchange(ref closed, 1) == 1)
                    return;
                keepAliveTimer.Dispose();
                client.Close();
                Closed?.Invoke();
            }
        }
    }
}
