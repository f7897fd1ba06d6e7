/*
 * Runs a local named-pipe server that admits only client processes whose executable passes a
 * signature check against the server's own executable. It then routes their commands to the
 * application manager. Start opens the server and hooks the connection event. Each verified
 * channel is stored in a shared dictionary keyed by its hash code, subscribed for messages and
 * disconnects, and only then told to start receiving. Each incoming message is dispatched by its
 * action string, and most actions send a response back on the same channel. Send broadcasts to
 * every stored channel, and Stop disposes the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VeltaLio.Auth;
using VeltaLio.Configuration;
using VeltaLio.Device;
using VeltaLio.Diagnostics;
using VeltaLio.Diagnostics.Device;
using VeltaLio.Net;
using VeltaLio.Net.Pipes;
using ActionStatus = VeltaLio.Net.Pipes.ActionStatus;
using VeltaLio.Windows.Net.Pipes;
using Newtonsoft.Json;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Application.Communication;

namespace VeltaLio.Windows.Agent.App
{
    /// <summary>
    /// All members are static, so the process holds at most one live server and one client table at
    /// a time.
    /// </summary>
    public class IPC_Service
    {
        #region Variables

        /// <summary>
        /// Stays null until Start runs; Stop checks for null, so calling it before Start only logs.
        /// </summary>
        private static WindowsPipeServer pipeServer = null;
        /// <summary>
        /// Touched from the connect handler, the disconnect handler and Send, possibly on different
        /// threads. Every access therefore locks on this dictionary instance itself.
        /// </summary>
        private static Dictionary<int, JPipeRemoteClient> dictPipeRemoteClient = new Dictionary<int, JPipeRemoteClient>();
        #endregion

        #region Public Methods
        /// <summary>
        /// Start IPC Service i.c. Pipe Server
        /// </summary>
        public static void Start()
        {
            Logger.LogVerbose(nameof(IPC_Service), nameof(Start), $"Start");
            try
            {
                // Start can be called again, but it overwrites this field without disposing a
                // server created earlier.
                pipeServer = new WindowsPipeServer(true, false);

                // Event: ChannelConnected
                pipeServer.ChannelConnected += OnChannelConnected;

                // Open server
                pipeServer.Open("VeltaLio.IPC.Windows.Agent.Server");
                Logger.LogVerbose(nameof(IPC_Service), nameof(Start), $"IPC Server started");
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller gets no signal that the
                // server failed to open and must rely on the log.
                Logger.LogError(nameof(IPC_Service), nameof(Start), ex);
            }
        }

        /// <summary>
        /// Stop IPC Service i.c. Pipe Server
        /// </summary>
        public static void Stop()
        {
            try
            {
                Logger.LogVerbose(nameof(IPC_Service), nameof(Stop), $"IPC Server stop");

                // Entries in the client dictionary are not cleared here; they leave only through
                // OnChannelDisconnected.
                if (pipeServer != null)
                {
                    pipeServer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(IPC_Service), nameof(Stop), ex);
            }
        }

        /// <summary>
        /// Send a message to every connected IPC client
        /// </summary>
        /// <param name="jMsg">Message to transmit to the connected IPC clients</param>
        public static void Send(JMessage jMsg)
        {
            Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelConnected), $"Send: JMessage: {jMsg}");

            // Sends go to a snapshot of the connected clients and run together; a client whose
            // send fails is logged and the other clients still get the message.
            List<KeyValuePair<int, JPipeRemoteClient>> clients;
            lock (dictPipeRemoteClient)
            {
                // The copy is taken under the lock so clients can connect or disconnect while
                // sends are in flight without breaking the enumeration.
                clients = dictPipeRemoteClient.ToList();
            }

            // Calling the async lambda starts each send at once. ToList forces the enumeration, so
            // every send is already running before WhenAll is reached.
            var sends = clients.Select(async client =>
            {
                try
                {
                    Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelConnected), $"Send client hashcode:{client.Key}: JMessage: {jMsg}");
                    await client.Value.SendAsync(jMsg).SuppressContextFlow();
                }
                catch (Exception ex)
                {
                    // The per-client catch keeps WhenAll from seeing faults. For example, with
                    // three clients where one pipe throws, two deliveries succeed, one error is
                    // logged and Send returns normally.
                    Logger.LogError(nameof(IPC_Service), nameof(Send), $"Send client hashcode:{client.Key} Exception: {ex}");
                }
            }).ToList();
            // Blocks the calling thread until every send has finished or failed.
            Task.WhenAll(sends).GetAwaiter().GetResult();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Event OnChannelConnected
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="channel">Connected client channel</param>
        private static void OnChannelConnected(object sender, JPipeRemoteClient channel)
        {
            try
            {
                // Both executable paths are resolved from the same pipe handle: one for the
                // connecting process, one for this server process.
                var clientPath = WindowsPipeAuthentication.GetClientExecutablePath(channel.NamedPipeServer.SafePipeHandle);
                Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelConnected), $"GetClientExecutablePath : {clientPath}");
                var serverPath = WindowsPipeAuthentication.GetServerExecutablePath(channel.NamedPipeServer.SafePipeHandle);
                Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelConnected), $"GetServerExecutablePath : {serverPath}");
                // If a path is null or malformed, constructing FileInfo throws. The outer catch
                // then only logs, so the channel is neither disconnected nor registered and never
                // starts receiving.
                var verifyResult = WindowsPipeAuthentication.VerifyFileSignature(serverFile: new FileInfo(serverPath), clientFile: new FileInfo(clientPath));

                // On a failed check the channel is dropped before any handlers are attached, so
                // OnChannelDisconnected does not run for it and it never enters the dictionary.
                if (!verifyResult)
                {
                    Logger.LogCritical(
                        nameof(IPC_Service),
                        nameof(OnChannelConnected),
                        $"VerifyFileSignature Failed. Disconnecting NamedPipe connection with process {clientPath}.");

                    channel.Disconnect();
                    return;
                }

                // The logged hash is of the sender, the server raising the event, not of the
                // connected channel.
                Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelConnected), $"OnChannelConnected  Channel: {sender.GetHashCode()}");

                // Event: ChannelMessageReceived
                channel.Received += OnChannelMessageReceived;

                // Event: ChannelDisconnected
                channel.Disconnected += OnChannelDisconnected;

                // Clients are keyed by GetHashCode, so a second channel with the same hash makes
                // Add throw; the catch only logs it, and that client then receives and handles
                // commands but never gets broadcasts from Send. Registration happens before Receive
                // starts, so a disconnect cannot be handled before the client is in the dictionary.
                try
                {
                    lock (dictPipeRemoteClient)
                    {
                        // The key must match what OnChannelDisconnected computes from its sender
                        // for the removal to find this entry.
                        dictPipeRemoteClient.Add(channel.GetHashCode(), channel);
                    }
                }
                finally
                {
                    // Begin receiving from client
                    channel.Receive();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(IPC_Service), nameof(OnChannelConnected), $"OnChannelConnected Channel Exception: {sender.GetHashCode()}, Exception: {ex}");
            }
        }

        /// <summary>
        /// Event OnChannelDisconnected
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Data</param>
        private static void OnChannelDisconnected(object sender, EventArgs e)
        {
            try
            {
                // The sender is cast with as to PipeRemoteClient. If the cast fails, the call
                // throws and the catch below logs it without removing or disposing anything.
                Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelDisconnected), $"OnChannelDisconnected (sender as PipeRemoteClient).GetHashCode(): {(sender as PipeRemoteClient).GetHashCode()}");

                lock (dictPipeRemoteClient)
                {
                    // Dictionary.Remove returns false rather than throwing when the key is absent,
                    // so a channel that never got registered passes through here quietly.
                    dictPipeRemoteClient.Remove((sender as PipeRemoteClient).GetHashCode());
                }

                (sender as PipeRemoteClient).Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(IPC_Service), nameof(OnChannelDisconnected), $"OnChannelDisconnected Channel Exception: {sender.GetHashCode()}, Exception: {ex}");
            }
        }

        /// <summary>
        /// Event OnChannelMessageReceived
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="message">Received message</param>
        private static async void OnChannelMessageReceived(object sender, JMessage message)
        {
            // Null messages get neither a response nor further handling.
            if (message == null)
            {
                Logger.LogError(nameof(IPC_Service), nameof(OnChannelMessageReceived), "JMessage is null");
                return;
            }

            Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"OnChannelMessageReceived Channel: {sender.GetHashCode()}, JMessage: {message}");

            try
            {
                // The response is built up front, but only the register, connect, unregister,
                // launchui, status and enrollmentinfo cases send it.
                JMessage response = message.CreateResponse();
                // Actions are matched case-sensitively against lowercase literals; any other
                // spelling falls to the default case.
                switch (message.Action)
                {
                    case "register":
                        if (message.HasData)
                        {
                            // The payload JSON is re-serialized from Data.Root and read as
                            // RegistrationInfo. If it deserializes to null, the next line throws,
                            // the catch logs it, and the client gets no response.
                            var regInfo = JsonConvert.DeserializeObject<RegistrationInfo>(message.Data.Root.ToString());
                            // Ownership is updated before RegisterAsync runs, so registration
                            // works with the value the client just supplied.
                            VeltaLio.Auth.DeviceMode.Instance.DeviceOwnership = regInfo.DeviceOwnership;

                            Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Set DeviceMode DeviceOwnership as: {regInfo.DeviceOwnership} received via Register");
                        }

                        // The ActionStatus returned by registration goes back to the client
                        // unchanged as the response data.
                        ActionStatus registerStatus = await ApplicationManager.Instance.RegisterAsync(message);
                        response.SetData(registerStatus);
                        var registrationStatus = registerStatus.Status == StatusResults.Success;
                        Logger.LogInformation(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Registration Status  : {registrationStatus}");

                        Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Sending Register response: {response}");
                        await (sender as JPipeRemoteClient).SendAsync(response).SuppressContextFlow();
                        break;

                    case "connect":
                        // Defaults come from local settings with null trace fields. They are kept
                        // when the message has no data, when GetData returns null, or when GetData
                        // throws.
                        var ownership = SettingsDataContainer.Local.GetValue<int>("DeviceOwnership");
                        DeviceConnectModel connectModel = new DeviceConnectModel(ownership, null, null);
                        if (message?.HasData == true)
                        {
                            try
                            {
                                var connectParameters = message.GetData<ConnectArguments>();
                                if (connectParameters != null)
                                {
                                    ownership = connectParameters.DeviceOwnership;
                                    // When arguments are present, the ownership and both trace
                                    // values from the client replace the defaults together.
                                    connectModel = new DeviceConnectModel(connectParameters.DeviceOwnership, connectParameters.TraceCorrelationId, connectParameters.TraceSource);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.LogError(nameof(IPC_Service), nameof(OnChannelMessageReceived) + "(Actions.Connect)", e);
                            }
                        }
                        // The chosen ownership is written to DeviceMode before Connect, matching
                        // the ordering used by register.
                        VeltaLio.Auth.DeviceMode.Instance.DeviceOwnership = ownership;
                        Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Connect with DeviceOwnershipType: {ownership}; {nameof(connectModel.TraceCorrelationId)}: {connectModel.TraceCorrelationId}; WakeUpReason: {connectModel.TraceSource}");
                        bool connectStatus = await ApplicationManager.Instance.Connect(connectModel);
                        // The boolean result is mapped onto the shared ActionStatus shape: true
                        // becomes Success and false becomes Failure.
                        response.SetData(new ActionStatus() { Status = connectStatus ? StatusResults.Success : StatusResults.Failure });
                        Logger.LogInformation(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Connect Status  : {connectStatus}");

                        await (sender as JPipeRemoteClient).SendAsync(response).SuppressContextFlow();
                        break;

                    case "unregister":
                        var unregistered = ApplicationManager.Instance.Unregister();
                        response.SetData(new ActionStatus() { Status = unregistered ? StatusResults.Success : StatusResults.Failure });
                        Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Sending Unregister response: {response}");
                        await (sender as JPipeRemoteClient).SendAsync(response).SuppressContextFlow();
                        break;
                    case "launchui":
                        // Reports Success whenever ShowUI completes. If it throws, the catch logs
                        // the error and no response is sent.
                        await ApplicationManager.Instance.ShowUI();
                        response.SetData(new ActionStatus() { Status = StatusResults.Success });
                        Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Sending LaunchUI response: {response}");
                        await (sender as JPipeRemoteClient).SendAsync(response).SuppressContextFlow();
                        break;


                    case "status":
                        var status = ApplicationManager.Instance.Status();
                        // Only the Connected enrollment state maps to Success; every other state
                        // is reported as Failure.
                        response.SetData(new ActionStatus() { Status = status == EnrollmentStatus.Connected ? StatusResults.Success : StatusResults.Failure });
                        Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Sending Status response: {response}");
                        await (sender as JPipeRemoteClient).SendAsync(response).SuppressContextFlow();
                        break;

                    case "enrollmentinfo":
                        // The response carries one of two shapes: a Failure ActionStatus when no
                        // info exists, otherwise the enrollment info object itself.
                        var enrollmentInfo = ApplicationManager.Instance.GetEnrollmentInfo();
                        if (enrollmentInfo == null)
                        {
                            response.SetData(new ActionStatus() { Status = StatusResults.Failure });
                        }
                        else
                        {
                            response.SetData(enrollmentInfo);
                        }
                        Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"Sending EnrollmentInfo response: {response}");
                        await (sender as JPipeRemoteClient).SendAsync(response).SuppressContextFlow();
                        break;

                    case "sessioninfo":
                        // Session info updates DeviceMode only when data is present and never
                        // sends a response.
                        if (message?.HasData == true)
                        {
                            var desktopSessionInfo = JsonConvert.DeserializeObject<DesktopSessionInfo>(message.Data.Root.ToString());
                            Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"SessionInfo SessionIdentifier: {desktopSessionInfo.SessionId}, SID: {desktopSessionInfo.Sid}");
                            Logger.LogVerbose(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"SessionInfo MDM Assigned Access Configuration: {desktopSessionInfo.MdmAssignedAccess?.Configuration}");
                            VeltaLio.Auth.DeviceMode.Instance.SetDesktopSessionInfo(desktopSessionInfo);
                        }
                        break;

                    case "closeagent":
                        // The process ends with exit code 0 after the delay, with no response to
                        // the caller and without Stop being called from here.
                        await Task.Delay(1500);
                        Environment.Exit(0);
                        break;

                    case "closeui":
                        // Closing the UI sends nothing back to the client.
                        ApplicationManager.Instance.DeviceController.CloseInteractiveUI();
                        break;
                    // Unrecognized actions are dropped silently, with no log entry and no
                    // response.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // This handler is async void, so this catch is the only thing keeping a failed
                // await from escaping the handler. Any action that throws leaves the client
                // without a response.
                Logger.LogError(nameof(IPC_Service), nameof(OnChannelMessageReceived), $"OnChannelMessageReceived Channel Exception: {sender.GetHashCode()}, Exception: {ex}");
            }
        }

        #endregion

    }

}
