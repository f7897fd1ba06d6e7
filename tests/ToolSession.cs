using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Device;
using VeltaLio.Device.Sys;
using VeltaLio.Tools;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;

namespace VeltaLio.Tests
{
    /// <summary>
    /// The session side of a tool, as the session joins them: the tool is made by the factory registered for the
    /// module, messages reach it as bytes decoded by its own processor, and what it sends is kept as the console
    /// decodes it.
    /// </summary>
    internal sealed class ToolSession : IClientToolManager
    {
        private readonly List<BearerMessage> sent = new List<BearerMessage>();

        public ToolSession(ushort moduleId, bool tsrAuthentication = true)
        {
            ModuleId = moduleId;
            IsTSRAuthentication = tsrAuthentication;
            var create = typeof(ClientToolFactory).GetMethod("CreateTool", BindingFlags.NonPublic | BindingFlags.Static);
            Tool = (IClientTool)create.Invoke(null, new object[] { this });
        }

        public IClientTool Tool { get; }
        public string SessionHandle => "session";
        public ushort ModuleId { get; }
        public bool IsActive => true;
        public bool IsTSRAuthentication { get; }

        /// <summary>Delivers the message as the session does: its bytes, decoded by the tool's processor.</summary>
        public void Receive(BearerMessage msg) => Tool.OnMessageReceived(Tool.CreateBearerMessageProcessor().ProcessMessage(msg.GetBytes()));

        /// <summary>Delivers the request and gives the tool's first message of type T.</summary>
        public T Send<T>(BearerMessage request) where T : BearerMessage
        {
            Receive(request);
            return Next<T>();
        }

        /// <summary>The first message of type T the tool sent that no call took yet, or null after the timeout.</summary>
        public T Next<T>(int timeoutMs = 20000) where T : BearerMessage
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (sent)
            {
                while (true)
                {
                    var found = sent.OfType<T>().FirstOrDefault();
                    if (found != null)
                    {
                        sent.Remove(found);
                        return found;
                    }
                    var left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                        return null;
                    Monitor.Wait(sent, left);
                }
            }
        }

        public Task<bool> SendAsync(BearerMessage msg)
        {
            lock (sent)
            {
                sent.Add(Tool.CreateBearerMessageProcessor().ProcessMessage(msg.GetBytes()));
                Monitor.PulseAll(sent);
            }
            return Task.FromResult(true);
        }

        public Task<bool> SendSignalAsync(SignalMessage msg) => Task.FromResult(true);
        public Task<bool> RelaySignalAsync(SignalMessage msg) => Task.FromResult(true);
        public Task<bool> SendAlertCodeAsync(int alertCode) => Task.FromResult(true);
        public Task<bool> SendAlertCodeInMessageAsync(int alertCode) => Task.FromResult(true);
        public void Suspended() { }
        public void Dispose() { }
    }

    /// <summary>
    /// A plain Linux device, for the sessions the tests open through the tools controller.
    /// </summary>
    internal sealed class TestEnvironment : IEnvironment, ISystemInformation
    {
        public ISystemInformation SystemInformation => this;
        public IMemory Memory => null;
        public INetworkInformation NetworkInformation => null;
        public IDisplayInformation DisplayInformation => null;
        public IUser User => null;
        public IDevices Devices => null;
        public DeviceReachability Reachability => DeviceReachability.Internet;
        public IDiskEncryption DiskEncryption => null;
        public string Identifier { get; set; } = "device-1";
        public string Name => "device";
        public string OperatingSystem => "Linux";
        public string SystemArchitecture => "64-bit";
        public string OperatingSystemVersion => "1";
        public string OperatingSystemKernelVersion => "1";
        public string Manufacturer => "maker";
        public string Model => "model";
        public string FirmwareVersion => "1";
        public string HardwareVersion => "1";
        public string ApplicationName => "agent";
        public string ApplicationVersion => "1";
        public string Culture => "en-US";
    }
}
