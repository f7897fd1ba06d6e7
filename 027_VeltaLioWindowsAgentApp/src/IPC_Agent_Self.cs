/*
 * Keeps one static named-pipe client to the local agent pipe "VeltaLio.IPC.Windows.Agent.Server"
 * and reconnects it whenever it drops. Start creates the client, hooks its Disconnected event and
 * connects; each successful connect starts receiving, marks the state connected and sends a
 * "launchui" request. SendWaitAsync uses the same client, so Start must run first.
 */
using VeltaLio.Net.Pipes;
using VeltaLio.Windows.Net.Pipes;
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using VeltaLio.Net;
using VeltaLio.Device;
using VeltaLio.Diagnostics;
using VeltaLio.Windows.Agent.App;
using VeltaLio.Windows.Utils.Interop;

namespace VeltaLio.Windows.Agent.App
{
    /// <summary>
    /// Interface to communicate with IPC Local Service
    /// </summary>
    public class IPC_Agent_Self
    {
        /// <summary>
        /// Shared by every member; it stays null until Start runs.
        /// </summary>
        private static WindowsPipeClient pipeClient = null;
        /// <summary>
        /// Set true only after a successful connect, and set false on a failed connect or a
        /// disconnect.
        /// </summary>
        private static bool isConnected = false;
        private static string PipeName = "VeltaLio.IPC.Windows.Agent.Server";

        public static bool IsConnected()
        {
            return isConnected;
        }
        public static void Start()
        {
            Logger.LogVerbose(nameof(IPC_Agent_Self), nameof(Start), "IPC Client begin");

            try
            {
                pipeClient = new WindowsPipeClient();
                pipeClient.Disconnected += OnDisconnected;

                Logger.LogVerbose(nameof(IPC_Agent_Self), nameof(Start), "IPC Client started");
                Connect();
            }
            catch (Exception ex)
            {
                Logger.LogVerbose(nameof(IPC_Agent_Self), nameof(Start), $"IPC Client Start Exception: {ex.Message}");
            }
        }

        public static void Stop()
        {
            try
            {
                pipeClient?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogVerbose(nameof(IPC_Agent_Self), nameof(Stop), $"IPC Client Stop Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Async void: the wait for the "launchui" reply runs unobserved, so exceptions are caught
        /// and logged here, as the callers cannot catch them.
        /// </summary>
        private static async void Connect()
        {
            try
            {
                // Connects to the pipe on the local machine (".") with a 3000 ms timeout. On
                // timeout the state becomes false, and no retry is scheduled from this branch.
                if (pipeClient.Connect(".", PipeName, 3000))
                {
                    pipeClient.Receive();

                    Logger.LogVerbose(nameof(IPC_Agent_Self), nameof(Connect), $"pipeClient connected!");
                    isConnected = true;

                    JMessage jMessage = new JMessage() { Action = "launchui" };
                    // Waits up to 3 s for a reply to "launchui"; the reply itself is not used.
                    await pipeClient.SendWaitAsync(jMessage, 3000);
                }
                else
                {
                    Logger.LogVerbose(nameof(IPC_Agent_Self), nameof(Connect), $"IPC Client pipeClient not connected!");
                    isConnected = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogVerbose(nameof(IPC_Agent_Self), nameof(Connect), $"IPC Client Connect Exception: {ex.Message}");
            }
        }

        private static void OnDisconnected(object sender, EventArgs e)
        {
            try
            {
                isConnected = false;
                // One reconnection attempt per disconnect event.
                Connect();
            }
            catch (Exception ex)
            {
                Logger.LogVerbose(nameof(IPC_Agent_Self), nameof(OnDisconnected), $"IPC Client OnChannelDisconnected Channel Exception: {sender.GetHashCode()}, Exception: {ex.Message}");
            }
        }

        public static async Task<JMessage> SendWaitAsync(JMessage jMsg, int timeout = 3000)
        {
            return await pipeClient.SendWaitAsync(jMsg, timeout);
        }
    }
}
