/*
 * Keeps one static named-pipe client connected to a server pipe on the local machine and
 * reconnects it whenever it drops. Start and OnDisconnected both call Stop and then
 * TryConnectUntilIsConnected, which runs one connect attempt and then retries every 500 ms in
 * ConnectAsync until a connect succeeds or its token is cancelled. PipeClient and
 * cancellationTokenSource are shared by all members. Each new loop or Stop cancels the previous
 * token, so an older retry loop ends. SendAsync and SendWaitAsync forward only while PipeClient
 * reports IsOpen.
 */
using VeltaLio.Diagnostics;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using VeltaLio.Windows.Net.Pipes;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VeltaLio.WPF.WindowsClient.Helper
{
    public class AgentIPCClient
    {
        /// <summary>
        /// Raised by Connect with the new WindowsPipeClient as sender, only after Receive has been
        /// started on it.
        /// </summary>
        public static event EventHandler Connected;

        private static readonly string PipeName = "VeltaLio.IPC.Windows.Agent.Presentation.Server";

        public static WindowsPipeClient PipeClient { get; private set; }

        /// <summary>
        /// Each TryConnectUntilIsConnected call cancels and replaces this source, and Stop cancels
        /// it, so an older retry loop stops at its next check.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSource = null;

        public static bool IsConnected => PipeClient?.IsOpen ?? false;

        public static async Task Start()
        {
            Logger.LogVerbose(nameof(AgentIPCClient), nameof(Start), "Initiating to start IPC Client");
            try
            {
                // Stopping first unhooks and disposes the old client, so its Disconnected event
                // cannot start a second reconnect loop alongside this one.
                Stop();
                // Start's first attempt waits up to 3000 ms; retries inside ConnectAsync also use
                // 3000 ms.
                await TryConnectUntilIsConnected(3000);
            }
            catch (Exception exception)
            {
                Logger.LogError(nameof(AgentIPCClient), nameof(Start), $"IPC Client Start Exception : {exception}");
            }
        }
        private static bool Connect(int timeOutMilliseconds)
        {
            PipeClient?.Dispose();
            var pipeClient = PipeClient = new WindowsPipeClient();
            // Handlers are attached before Connect, so a drop right after connecting already
            // reaches OnDisconnected.
            pipeClient.Disconnected += OnDisconnected;
            pipeClient.Received += OnReceived;
            // Connect blocks for up to timeOutMilliseconds. On failure PipeClient is set back to
            // null, so IsConnected and the send methods treat it as closed. A client that a later
            // Start or disconnect replaced meanwhile is dropped and leaves the newer one alone.
            if (pipeClient.Connect(".", PipeName, timeOutMilliseconds) && pipeClient == PipeClient && !pipeClient.IsDisposed)
            {
                pipeClient.Receive();
                Logger.LogVerbose(nameof(AgentIPCClient), nameof(Connect), "IPC Client started");
                Connected?.Invoke(pipeClient, EventArgs.Empty);
                return true;
            }
            else
            {
                pipeClient.Dispose();
                if (pipeClient == PipeClient)
                {
                    PipeClient = null;
                }
                Logger.LogVerbose(nameof(AgentIPCClient), nameof(Connect), "IPC Client not started.");
                return false;
            }
        }

        private static void OnReceived(object sender, JMessage data)
        {
            Logger.LogVerbose(nameof(AgentIPCClient), nameof(OnReceived), $"JMessage : {data}");
        }

        public static void Stop()
        {
            try
            {
                if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested)
                {
                    cancellationTokenSource.Cancel();
                }
                if (PipeClient != null)
                {
                    // Handlers are removed before Dispose, so any Disconnected raised while
                    // disposing cannot reach OnDisconnected and start a reconnect.
                    PipeClient.Disconnected -= OnDisconnected;
                    PipeClient.Received -= OnReceived;
                }
                PipeClient?.Dispose();
            }
            catch (Exception exception)
            {
                Logger.LogError(nameof(AgentIPCClient), nameof(Stop), $"IPC Client Stop Exception: {exception}");
            }
        }

        private static async Task<bool> ConnectAsync(CancellationToken cancellationToken, int timeOutMilliseconds)
        {
            // The first attempt uses the caller's timeout and runs even if the token is already
            // cancelled.
            if (Connect(timeOutMilliseconds))
            {
                return true;
            }
            while (!cancellationToken.IsCancellationRequested)
            {
                // Each retry waits 500 ms and then connects with a timeout of 3000 ms, so a
                // cancelled loop ends within one try. The loop ends only on a successful connect or
                // when the token is cancelled.
                if (await Task.Delay(500, cancellationToken).ContinueWith(t => !cancellationToken.IsCancellationRequested && Connect(3000), cancellationToken))
                {
                    break;
                }
            }
            // The result is read from PipeClient rather than from the loop, so a cancelled loop
            // returns false unless another client is open.
            return PipeClient?.IsOpen ?? false;
        }

        /// <summary>
        /// Being async void, nothing awaits this handler, so every exception must be caught and
        /// logged here.
        /// </summary>
        private static async void OnDisconnected(object sender, EventArgs e)
        {
            try
            {
                Stop();
                // A drop passes -1 as the first attempt's timeout, and the loop keeps retrying
                // until a connect succeeds or a newer Start or Stop cancels it.
                await TryConnectUntilIsConnected(-1);
            }
            catch (Exception exception)
            {
                Logger.LogError(nameof(AgentIPCClient), nameof(OnDisconnected), $"IPC Client OnChannelDisconnected Channel Exception: {sender.GetHashCode()}, Exception: {exception}");
            }
        }

        private static async Task TryConnectUntilIsConnected(int timeOutMilliseconds)
        {
            try
            {
                if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested)
                {
                    cancellationTokenSource?.Cancel();
                }
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = new CancellationTokenSource();
                // When the delay is cancelled, awaiting the cancelled continuation throws
                // TaskCanceledException, which lands in the catch below and is logged.
                if (await ConnectAsync(cancellationTokenSource.Token, timeOutMilliseconds))
                {
                    // After a successful connect the source is cancelled and disposed but stays in
                    // the field; a later call finds it already cancelled and skips Cancel.
                    cancellationTokenSource?.Cancel();
                    cancellationTokenSource?.Dispose();
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(nameof(AgentIPCClient), nameof(TryConnectUntilIsConnected), $"Exception: {exception}");
            }
        }

        public static async Task<bool> SendAsync(JMessage message)
        {
            if (PipeClient?.IsOpen ?? false)
            {
                // Only the message's action and sequence numbers are logged, not its payload.
                Logger.LogVerbose(nameof(AgentIPCClient), nameof(SendAsync), $"JMessage - Action : {message.Action}, SequenceNumber : {message.SequenceNumber}, ReferenceSequenceNumber : {message.ReferenceSequenceNumber}");
                return await PipeClient.SendAsync(message);
            }
            return false;
        }

        public static async Task<JMessage> SendWaitAsync(JMessage message, int timeout = 30000)
        {
            // Returns null when no open client exists, like SendAsync's IsOpen check.
            return (PipeClient?.IsOpen ?? false) ? await PipeClient.SendWaitAsync(message, timeout) :
                              (JMessage)null;
        }
    }
}
