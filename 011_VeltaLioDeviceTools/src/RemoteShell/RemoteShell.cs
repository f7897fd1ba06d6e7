namespace VeltaLio.Device.Tools.RemoteShell
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using VeltaLio.Device.Sys;
    using VeltaLio.Device.Tools.Diagnostics;
    using VeltaLio.Diagnostics;
    using VeltaLio.Diagnostics.Audit;
    using VeltaLio.Serialization;
    using VeltaLio.Tools.Messages;
    using VeltaLio.Tools.ProtocolStack;
    using VeltaLio.Tools.RemoteShell.BearerMessages;

    /// <summary>
    /// Device side of the remote shell tool: each session gets a command interpreter of the
    /// platform (cmd.exe on Windows, /bin/sh elsewhere). Every ShellInput is one command line
    /// written to the interpreter, and what it prints comes back as ShellOutput posts.
    /// </summary>
    public class RemoteShell : IClientTool
    {
        private const string LogLevelDebug = "DEBUG";

        /// <summary>
        /// Keys into the EventHandlerList, one for each event.
        /// </summary>
        private static readonly object STATE_CHANGED_EVENT = new ();
        private static readonly object NOTIFY_EVENT = new ();

        private readonly object shellLock = new ();
        private IClientToolManager? toolManager;
        private EventHandlerList? handlers;
        private Process? shell;
        private ushort rows;
        private ushort cols;

        private RemoteShell(IClientToolManager toolManager)
        {
            this.toolManager = toolManager;
            this.handlers = new EventHandlerList();
        }

        public event EventHandler StateChanged
        {
            add
            {
                this.handlers!.AddHandler(STATE_CHANGED_EVENT, value);
            }

            remove
            {
                this.handlers!.RemoveHandler(STATE_CHANGED_EVENT, value);
            }
        }

        public event EventHandler<NotifyEventArgs>? Event
        {
            add
            {
                this.handlers!.AddHandler(NOTIFY_EVENT, value);
            }

            remove
            {
                this.handlers!.RemoveHandler(NOTIFY_EVENT, value);
            }
        }

        public string? SessionHandle => this.toolManager?.SessionHandle;

        public ushort ModuleId => this.toolManager?.ModuleId ?? 0;

        public bool IsActive => this.toolManager?.IsActive ?? false;

        public async Task<bool> SendAlertAsync(int alertCode)
        {
            return await this.toolManager!.SendAlertCodeAsync(alertCode);
        }

        public async Task<bool> SendSignalAsync(SignalMessage signalMessage)
        {
            return await this.toolManager!.SendSignalAsync(signalMessage);
        }

        public IBearerMessageProcessor CreateBearerMessageProcessor()
        {
            return new RemoteShellBearerMessageProcessor();
        }

        /// <summary>
        /// Registers the factory under the device remote shell id. The shell needs nothing of the
        /// device environment the controller hands in.
        /// </summary>
        public static void Register(IEnvironment environment)
        {
            ClientToolFactory.Register(
                ModuleIdentifiers.DevRemoteShell,
                (IClientToolManager m) =>
                {
                    return new RemoteShell(m);
                });
        }

        private void NotifyEvent(RemoteShellEventIds eventId)
        {
            try
            {
                (this.handlers![NOTIFY_EVENT] as EventHandler<NotifyEventArgs>)?.Invoke(this, new NotifyEventArgs(this.ModuleId, (int)eventId));
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteShell), nameof(NotifyEvent), ex);
            }
        }

        private void NotifyStateChanged()
        {
            try
            {
                (this.handlers![STATE_CHANGED_EVENT] as EventHandler)?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteShell), nameof(NotifyStateChanged), ex);
            }
        }

        /// <summary>
        /// An active session is asked to disconnect over the channel; an inactive one has its tool
        /// manager disposed. The shell process ends either way.
        /// </summary>
        public async Task DisconnectAsync()
        {
            await Task.Yield();
            if (!this.IsActive)
            {
                this.toolManager?.Dispose();
            }
            else
            {
                await this.SendAsync(new DisconnectRequest());
            }

            this.NotifyEvent(RemoteShellEventIds.Disconnect);
            this.StopShell();
        }

        /// <summary>
        /// Sends are dropped while the session is inactive; send errors are logged.
        /// </summary>
        private async Task SendAsync(BearerMessage msg)
        {
            try
            {
                if (this.IsActive && this.toolManager != null)
                {
                    await this.toolManager.SendAsync(msg);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteShell), nameof(SendAsync), ex);
            }
        }

        public void Dispose()
        {
            this.StopShell();
        }

        public void OnClose()
        {
            this.StopShell();

            Logger.Log($"{nameof(RemoteShell)}.{nameof(this.OnClose)}", LogLevelDebug);
        }

        public void OnLinkDown()
        {
            Logger.Log($"{nameof(RemoteShell)}.{nameof(this.OnLinkDown)}", LogLevelDebug);
            this.NotifyStateChanged();
            this.NotifyEvent(RemoteShellEventIds.LinkDown);
        }

        public void OnLinkUp()
        {
            Logger.Log($"{nameof(RemoteShell)}.{nameof(this.OnLinkUp)}", LogLevelDebug);
            this.NotifyStateChanged();
            this.NotifyEvent(RemoteShellEventIds.LinkUp);
        }

        /// <summary>
        /// async void, like the other tools: the caller does not wait, and every exception is
        /// logged here.
        /// </summary>
        public async void OnMessageReceived(BearerMessage msg)
        {
            try
            {
                Logger.LogInformation(nameof(RemoteShell), nameof(this.OnMessageReceived), $"{msg}");
                switch ((RemoteShellClassID)msg.ClassID)
                {
                    case RemoteShellClassID.FEATURE_CAPABILITY:
                        await this.HandleFeatureCapability((FeatureCapabilityRequest)msg).ConfigureAwait(false);
                        break;
                    case RemoteShellClassID.SHELL_INPUT:
                        this.HandleShellInput((ShellInput)msg);
                        break;
                    case RemoteShellClassID.SET_WIN_SIZE:
                        this.HandleSetWinSize((SetWinSize)msg);
                        break;
                    case RemoteShellClassID.DISCONNECT_REQUEST:
                        await this.SendAsync(msg).ConfigureAwait(false);
                        this.StopShell();
                        break;
                    case RemoteShellClassID.AUTHENTICATION:
                        Logger.LogError(nameof(RemoteShell), nameof(this.OnMessageReceived), "Deprecated AUTHENTICATION Message Not Supported!");
                        var resp = new AuthenticateResponse((AuthenticateRequest)msg);
                        resp.ResponseCode.Data = AuthenticateResponseCode.REJECTED;
                        await this.SendAsync(resp).ConfigureAwait(false);
                        break;
                    case RemoteShellClassID.AUTHENTICATION1_1:
                        Logger.LogError(nameof(RemoteShell), nameof(this.OnMessageReceived), "Deprecated AUTHENTICATION1_1 Message Not Supported!");
                        var resp1_1 = new Authenticate1_1Response((Authenticate1_1Request)msg);
                        resp1_1.ResponseCode.Data = Authenticate1_1ResponseCode.REJECTED;
                        await this.SendAsync(resp1_1).ConfigureAwait(false);
                        break;
                    default:
                        Logger.LogWarning(nameof(RemoteShell), nameof(this.OnMessageReceived), $"Unknown ClassID {msg.ClassID}");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteShell), nameof(this.OnMessageReceived), ex);
            }
        }

        /// <summary>
        /// As in the file manager: only TSR-authenticated sessions get the shell's feature list;
        /// an older server is sent a disconnect before the default capability.
        /// </summary>
        private async Task HandleFeatureCapability(FeatureCapabilityRequest req)
        {
            this.NotifyEvent(RemoteShellEventIds.Connected);
            var fc = new FeatureCapability();
            if (this.toolManager!.IsTSRAuthentication)
            {
                fc.isAuthRequired = false;
                fc.AuthMode = 3;
            }
            else
            {
                Logger.LogCritical(nameof(RemoteShell), nameof(this.OnMessageReceived), "Older Server. Deprecated Tool Authentication!");
                await this.SendAsync(new DisconnectRequest());
            }

            var resp = new FeatureCapabilityResponse(req);
            resp.capabilityList.Data = Xml.Serialize<FeatureCapability>(fc);
            await this.SendAsync(resp);
        }

        /// <summary>
        /// Writes the input to the shell as one command line, starting the shell first when none
        /// runs (the first input, or after the shell exited).
        /// </summary>
        private void HandleShellInput(ShellInput input)
        {
            var command = (input.Input ?? string.Empty).TrimEnd('\r', '\n');
            RemoteShellEvent.CommandExecBegin.LogEvent($"[{command}]");
            var status = "Failed";
            try
            {
                lock (this.shellLock)
                {
                    if (this.shell == null || this.shell.HasExited)
                    {
                        this.shell = this.StartShell();
                    }

                    this.shell.StandardInput.WriteLine(command);
                    this.shell.StandardInput.Flush();
                    status = "Completed";
                }
            }
            finally
            {
                RemoteShellEvent.CommandExecEnd.LogEvent($"[{command}] {status}");
            }
        }

        /// <summary>
        /// The shell talks through pipes, not a terminal, so a running shell cannot be resized;
        /// the size is handed to the next shell started as COLUMNS and LINES.
        /// </summary>
        private void HandleSetWinSize(SetWinSize size)
        {
            Logger.LogVerbose(nameof(RemoteShell), nameof(this.HandleSetWinSize), $"Rows {size.Rows} Cols {size.Cols}");
            this.rows = size.Rows;
            this.cols = size.Cols;
        }

        private Process StartShell()
        {
            var info = new ProcessStartInfo(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "cmd.exe" : "/bin/sh")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile)
            };
            if (this.rows != 0 && this.cols != 0)
            {
                info.EnvironmentVariables["LINES"] = this.rows.ToString();
                info.EnvironmentVariables["COLUMNS"] = this.cols.ToString();
            }

            var process = Process.Start(info)!;
            Logger.LogInformation(nameof(RemoteShell), nameof(this.StartShell), $"{info.FileName} started, pid {process.Id}");
            _ = Task.Run(() => this.ForwardOutput(process.StandardOutput));
            _ = Task.Run(() => this.ForwardOutput(process.StandardError));
            return process;
        }

        /// <summary>
        /// Sends what the shell prints as it comes, not only whole lines, so prompts show too.
        /// Ends when the shell closes the stream.
        /// </summary>
        private async Task ForwardOutput(StreamReader reader)
        {
            var buffer = new char[4096];
            try
            {
                int count;
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    await this.SendAsync(new ShellOutput { Output = new string(buffer, 0, count) });
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteShell), nameof(this.ForwardOutput), ex);
            }
        }

        /// <summary>
        /// Ends the shell process, if one runs.
        /// </summary>
        private void StopShell()
        {
            Process? process;
            lock (this.shellLock)
            {
                process = this.shell;
                this.shell = null;
            }

            if (process == null)
            {
                return;
            }

            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }

                Logger.LogInformation(nameof(RemoteShell), nameof(this.StopShell), $"Shell ended, pid {process.Id}");
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteShell), nameof(this.StopShell), ex);
            }
            finally
            {
                process.Dispose();
            }
        }
    }
}
