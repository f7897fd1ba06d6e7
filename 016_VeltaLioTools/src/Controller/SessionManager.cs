using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Device.Sys;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;

namespace VeltaLio.Tools
{
    /// <summary>
    /// Runs one session at a time on an ApListener and reports it: its state, the tools it
    /// creates and closes, and the session messages it receives.
    /// </summary>
    public class SessionManager
    {
        private IApListener listener;

        public event EventHandler<ToolEventArgs> ToolCreated;
        public event EventHandler<ToolEventArgs> ToolClosed;
        public event EventHandler StateChanged;
        public event SessionMessageEventHandler SessionMessageReceived;

        public SessionManagerState State { get; private set; }

        public IEnumerable<ushort> GetConnectedTools()
        {
            return listener?.GetConnectedTools() ?? Enumerable.Empty<ushort>();
        }

        /// <summary>
        /// A session already running is closed first.
        /// </summary>
        internal void Open(string sessionHandle, ISystemInformation systemInformation)
        {
            Close();
            var apListener = new ApListener(sessionHandle, systemInformation);
            apListener.SessionCreated += OnSessionCreated;
            apListener.SessionSuspended += OnSessionSuspended;
            apListener.SessionReleased += OnSessionReleased;
            apListener.SessionMessageReceived += OnSessionMessageReceived;
            apListener.ToolCreated += OnToolCreated;
            apListener.ToolClosed += OnToolClosed;
            listener = apListener;
            SetState(SessionManagerState.Setup);
            apListener.OpenSession();
        }

        /// <summary>
        /// Drops the session's link and tools at once.
        /// </summary>
        internal void Close()
        {
            var apListener = Interlocked.Exchange(ref listener, null);
            if (apListener == null)
                return;
            apListener.SessionCreated -= OnSessionCreated;
            apListener.SessionSuspended -= OnSessionSuspended;
            apListener.SessionReleased -= OnSessionReleased;
            apListener.SessionMessageReceived -= OnSessionMessageReceived;
            apListener.ToolCreated -= OnToolCreated;
            apListener.ToolClosed -= OnToolClosed;
            apListener.Dispose();
            SetState(SessionManagerState.NONE);
        }

        public async Task SendChatMessageAsync(SignalMessage chatMessage)
        {
            var apListener = listener;
            if (apListener != null)
                await apListener.SendChatSignalMessageAsync(chatMessage).SuppressContextFlow();
        }

        private void SetState(SessionManagerState state)
        {
            State = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnSessionCreated() => SetState(SessionManagerState.Open);

        private void OnSessionSuspended() => SetState(SessionManagerState.SUSPENDED);

        private void OnSessionReleased() => SetState(SessionManagerState.NONE);

        private void OnSessionMessageReceived(SignalMessage message) => SessionMessageReceived?.Invoke(this, message);

        private void OnToolCreated(object sender, ITool tool) => ToolCreated?.Invoke(this, new ToolEventArgs(tool));

        private void OnToolClosed(object sender, ITool tool) => ToolClosed?.Invoke(this, new ToolEventArgs(tool));
    }

    public class ToolEventArgs : EventArgs
    {
        public ToolEventArgs(ITool tool)
        {
            Tool = tool;
            ModuleId = tool.ModuleId;
        }

        public ushort ModuleId { get; }

        public ITool Tool { get; }
    }
}
