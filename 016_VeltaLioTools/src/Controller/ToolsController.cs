using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VeltaLio.Auth;
using VeltaLio.Auth.SecurityDescriptor;
using VeltaLio.Channels;
using VeltaLio.Channels.AnchorChannel;
using VeltaLio.Device;
using VeltaLio.Diagnostics;

namespace VeltaLio.Tools
{
    /// <summary>
    /// Opens support sessions for the device: it asks the enrollment server for a session handle
    /// and runs the session on it through the SessionManager.
    /// </summary>
    public class ToolsController
    {
        private readonly IAnchorClient anchorClient = new AnchorClient();

        public ToolsController(DeviceObject device)
        {
            Device = device;
            SessionManager = new SessionManager();
        }

        public DeviceObject Device { get; }

        public SessionManager SessionManager { get; }

        public SessionManagerState State => SessionManager.State;

        /// <summary>
        /// Raised after each request for a session handle, with its outcome.
        /// </summary>
        public event EventHandler<ActionStatus> SessionHandleStatus;

        public IEnumerable<ushort> GetConnectedTools()
        {
            return SessionManager.GetConnectedTools();
        }

        /// <summary>
        /// Starts a session on a new handle; the session then connects, and reconnects after a
        /// drop, on its own. An ownership above ANY is the one the consent checks read; otherwise
        /// the enrolled ownership is.
        /// </summary>
        public async Task<bool> ConnectAsync(int deviceOwnership)
        {
            DeviceMode.Instance.DeviceOwnership = deviceOwnership > DeviceOwnershipType.ANY ? deviceOwnership : Device.Enrollment.DeviceOwnership;
            var handle = await GetSessionHandleAsync().SuppressContextFlow();
            if (handle == null)
                return false;

            SessionManager.Open(handle, Device.Environment?.SystemInformation);
            return true;
        }

        /// <summary>
        /// Like ConnectAsync, but a session that is not open within the given time is closed.
        /// </summary>
        public async Task<bool> ConnectOnce(int deviceOwnership, int milliseconds)
        {
            var opened = new TaskCompletionSource<bool>();
            EventHandler onStateChanged = (s, e) =>
            {
                if (SessionManager.State == SessionManagerState.Open)
                    opened.TrySetResult(true);
            };
            SessionManager.StateChanged += onStateChanged;
            try
            {
                if (!await ConnectAsync(deviceOwnership).SuppressContextFlow())
                    return false;
                if (State == SessionManagerState.Open || await Task.WhenAny(opened.Task, Task.Delay(milliseconds)).SuppressContextFlow() == opened.Task)
                    return true;

                Logger.LogWarning(nameof(ToolsController), nameof(ConnectOnce), $"Session not open after {milliseconds} ms");
                SessionManager.Close();
                return false;
            }
            finally
            {
                SessionManager.StateChanged -= onStateChanged;
            }
        }

        /// <summary>
        /// The handle comes with the security descriptor that the tool checks use, and the API
        /// version that tells whether the descriptor applies. The previous handle is kept so a new
        /// session can be told from a reconnect.
        /// </summary>
        private async Task<string> GetSessionHandleAsync()
        {
            var enrollment = Device.Enrollment;
            try
            {
                var (response, apiVersion) = await anchorClient.GetSessionHandleAsync(enrollment.AnchorUrl, enrollment.Uuid, enrollment.Key, enrollment.CryptoSuite).SuppressContextFlow();
                if (!string.IsNullOrEmpty(response?.Handle))
                {
                    SecurityDescriptorService.Instance.SessionHandleApiVersion = apiVersion;
                    SecurityDescriptorService.Instance.SecurityDescriptor = response.SecurityDescriptorInfo;
                    ClientPolicyInformation.PreviousSessionHandle = ClientPolicyInformation.SessionHandle;
                    ClientPolicyInformation.SessionHandle = response.Handle;
                    SessionHandleStatus?.Invoke(this, ActionStatus.Success);
                    return response.Handle;
                }
                Logger.LogError(nameof(ToolsController), nameof(GetSessionHandleAsync), "No session handle");
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(ToolsController), nameof(GetSessionHandleAsync), e);
            }

            SessionHandleStatus?.Invoke(this, ActionStatus.Failure);
            return null;
        }
    }
}

namespace VeltaLio.Device
{
    /// <summary>
    /// Outcome of a request for a session handle.
    /// </summary>
    public enum ActionStatus
    {
        Failure = 0,
        Success = 1
    }
}
