/*
 * Accepts named pipe clients and passes connected streams to subscribers as remote client
 * channels. Open stores the pipe name, marks the server open and enters BeginAccept, which creates
 * a listening stream, sets socket permissions on Linux or macOS and starts an asynchronous wait. A
 * wait that completes synchronously is processed inside BeginAccept's loop; otherwise
 * WaitForConnectionCallback processes it and calls BeginAccept again.
 * ProcessWaitForConnectionResult wraps the connected stream in a PipeRemoteClient, which the
 * generic subclass re-raises through a typed event.
 */
using System;
using System.IO;
using System.IO.Pipes;
using VeltaLio.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using VeltaLio.Utils;


namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// This represents the server side that will accept a client connection from PipeClient.
    /// </summary>
    /// <typeparam name="TChannel"></typeparam>
    public class PipeServer<TChannel> : PipeServer, IServerChannel<TChannel> where TChannel : PipeRemoteClient
    {
        /// <summary>
        /// Key object under which typed ChannelConnected handlers are stored through AddHandler and
        /// looked up through GetHandler.
        /// </summary>
        private static readonly object CONNECTED_EVENT = new object();

        /// <summary>
        /// EventHandler fires when the remote client (PipeClient) has connected.
        /// </summary>
        public event ChannelEventHandler<TChannel> ChannelConnected
        {
            add => AddHandler(CONNECTED_EVENT, value);
            remove => RemoveHandler(CONNECTED_EVENT, value);
        }

        /// <summary>
        /// Base handling runs first, then the typed event is raised only for a TChannel; unless
        /// OnChannelConnected(NamedPipeServerStream) is overridden to build TChannel objects, the
        /// channel is a plain PipeRemoteClient, so this holds only when TChannel is
        /// PipeRemoteClient.
        /// </summary>
        protected override void OnChannelConnected(IChannel channel)
        {
            Logger.LogVerbose("PipeServer", "OnChannelConnected", "TChannel enter");

            base.OnChannelConnected(channel);

            if (channel is TChannel)
            {
                NotifyChannelConnected(channel as TChannel);
            }
        }

        protected void NotifyChannelConnected(TChannel channel)
        {
            // Subscriber exceptions are logged and swallowed, so a failing handler does not escape
            // into the accept path that raised the event.
            try
            {
                Logger.LogVerbose("PipeServer", "NotifyChannelConnected", "TChannel enter");
                GetHandler<ChannelEventHandler<TChannel>>(CONNECTED_EVENT)?.Invoke(this, channel);
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeServer", "NotifyChannelConnected", ex);
            }
        }

        public PipeServer(Frame channelsFrame) : base(channelsFrame)
        {
        }
    }

    /// <summary>
    /// This represents the server side that will accept a client connection from PipeClient.
    /// </summary>
        public class PipeServer : ServerChannel<PipeRemoteClient>
    {
        /// <summary>
        /// Null until Open; it also becomes the Name given to every PipeRemoteClient.
        /// </summary>
        protected string pipeName = null;
        private bool isOpen = false;
        /// <summary>
        /// The instance currently waiting for a client; replaced whenever a connection is processed
        /// or a new wait begins.
        /// </summary>
        private NamedPipeServerStream pipeServer = null;
        protected Frame channelsFrame;

        /// <summary>
        /// True from Open until OnClose or disposal; BeginAccept's loop stops as soon as this turns
        /// false.
        /// </summary>
        public override bool IsOpen => isOpen && !IsDisposed;

        public PipeServer(Frame channelsFrame)
        {
            this.channelsFrame = channelsFrame;
        }

        public virtual void Open(string pipeName)
        {
            Logger.LogVerbose("PipeServer", "Open", "enter for pipeName = " + pipeName);
            this.pipeName = pipeName;
            // Set before BeginAccept because its loop runs only while IsOpen is true.
            isOpen = true;

            BeginAccept();
        }

        public string Name => pipeName;

        protected virtual void BeginAccept()
        {
            Logger.LogVerbose("PipeServer", "BeginAccept", "enter for pipeName = " + this.pipeName );
            // In the callback path the previous instance is the unconnected stream made by
            // ProcessWaitForConnectionResult, not the connected one, which its remote client owns.
            var previousPipeServer = pipeServer;
            pipeServer = CreatePipeServerStream();
            previousPipeServer?.Dispose();
            SetPipePermissions();

            while (IsOpen)
            {
                try
                {
                    Logger.LogInformation("PipeServer", "BeginAccept", "PipeName: " + this.pipeName);
                    // The stream is passed as state so the wait is ended on the instance that
                    // started it, even after the field has been replaced.
                    var asyncResult = pipeServer.BeginWaitForConnection(WaitForConnectionCallback, pipeServer);
                    // A pending wait is finished by WaitForConnectionCallback, which restarts
                    // accepting itself, so the loop exits; a synchronous completion is processed
                    // here and the loop waits again on the fresh instance
                    // ProcessWaitForConnectionResult created.
                    if (!asyncResult.CompletedSynchronously)
                        break;
                    Logger.LogVerbose("PipeServer", "BeginAccept", "calling ProcessWaitForConnectionResult for pipeName = " + this.pipeName);
                    ProcessWaitForConnectionResult(asyncResult);
                }
                catch (InvalidOperationException ex)
                {
                    Logger.LogError("PipeServer", "BeginAccept", ex);
                    // OnClose clears the open flag, so each of these handlers ends the loop after
                    // logging.
                    OnClose();
                }
                catch (PlatformNotSupportedException ex)
                {
                    Logger.LogError("PipeServer", "BeginAccept", ex);
                    OnClose();
                }
                catch (Exception ex)
                {
                    Logger.LogError("PipeServer", "BeginAccept", ex);
                    OnClose();
                }
            }
        }

        /// <summary>
        /// Creates the next instance of the pipe for a client to connect to.
        /// </summary>
        protected virtual NamedPipeServerStream CreatePipeServerStream()
        {
            // MaxAllowedServerInstances lets a new listening instance share the name while earlier
            // connected instances stay with their remote clients.
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        [ExcludeFromCodeCoverage]
        private void SetPipePermissions()
        {
            // On Linux and macOS the pipe is a Unix socket at <temp>/CoreFxPipe_<name>.
            var socketPath = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);
            // Only Linux and macOS are changed; on other platforms no permissions are set here.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Syscall.chmod(socketPath, 0x1F6); // 0766
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Syscall.chmod(socketPath, 0x1E8); // 0750
            }
        }

        /// <summary>
        /// Accept the connection if there a pending connection request.
        /// </summary>
        /// <param name="ar"></param>
        protected virtual void WaitForConnectionCallback(IAsyncResult ar)
        {
            Logger.LogVerbose("PipeServer", "BeginAccept", "enter WaitForConnectionCallback for pipeName = " + this.pipeName);
            // Synchronous completions were already processed by BeginAccept's loop; handling them
            // here too would raise the connection twice.
            if (ar.CompletedSynchronously)
                return;
            ProcessWaitForConnectionResult(ar);
            BeginAccept();
        }

        protected virtual void ProcessWaitForConnectionResult(IAsyncResult ar)
        {
            NamedPipeServerStream localPipeServer = null;
            try
            {
                // The next listening instance is created before the connected one is handed off;
                // the connected stream comes from AsyncState, not from this field.
                pipeServer = CreatePipeServerStream();
                Logger.LogVerbose("PipeServer", "ProcessWaitForConnectionResult", "enter ProcessWaitForConnectionResult for pipeName = " + this.pipeName);
                localPipeServer = ar.AsyncState as NamedPipeServerStream;
                localPipeServer.EndWaitForConnection(ar);
                Logger.LogVerbose("PipeServer", "ProcessWaitForConnectionResult", "EndWaitForConnection for pipeName = " + this.pipeName);
                var connectedPipeServer = localPipeServer;
                // Cleared before the handoff so the catch blocks do not dispose a stream that now
                // belongs to the new remote client.
                localPipeServer = null;
                OnChannelConnected(connectedPipeServer);
            }
            catch (InvalidOperationException ex)
            {
                Logger.LogError("PipeServer", "ProcessWaitForConnectionResult", ex);
                localPipeServer?.Dispose();
                // Only InvalidOperationException shuts the server down; other failures dispose the
                // half-accepted stream and accepting continues.
                OnClose();
            }
            catch (Exception ex)
            {
                Logger.LogError("PipeServer", "ProcessWaitForConnectionResult", ex);
                localPipeServer?.Dispose();
            }
        }

        protected virtual void OnChannelConnected(NamedPipeServerStream namedPipeServerStream)
        {
            // channelsFrame.Create() is called for every connection, and each remote client is
            // named after the pipe.
            OnChannelConnected(new PipeRemoteClient(Name, namedPipeServerStream, channelsFrame.Create()));
        }

        #region IDisposable members
        protected override void OnClose()
        {
            // Only the listening instance is disposed here; connected streams are disposed by
            // their PipeRemoteClient.
            pipeServer?.Close();
            pipeServer?.Dispose();
            pipeServer = null;
            isOpen = false;
            base.OnClose();
        }
        #endregion
    }
}
