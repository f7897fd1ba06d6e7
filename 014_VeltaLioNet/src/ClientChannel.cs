/*
 * Base client transport that adds framing, event dispatch and shutdown on top of a subclass's raw
 * send, receive and disconnect. SendAsync refuses closed or disconnected channels, frames the
 * bytes and passes them to OnSendAsync with a shared abort token. Bytes that subclasses hand to
 * ProcessReceived are either deframed into whole packets or passed through as is, and both paths
 * end in the Received event. NotifyDisconnected raises Disconnected at most once and cancels that
 * token; Dispose cancels it too and releases it.
 */
namespace VeltaLio.Net
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using VeltaLio.Diagnostics;

    public abstract class ClientChannel : IChannel
    {
        private static readonly object DISCONNECTED_EVENT = new object();
        private static readonly object RECEIVED_EVENT = new object();
        private const int MAX_BUFFER_SIZE = 65536;
        /// <summary>
        /// Keyed by the static key objects; also holds delegates that subclasses register through
        /// AddHandler.
        /// </summary>
        private EventHandlerList handlers;
        private Framer framer;
        /// <summary>
        /// Its token goes to every OnSendAsync call and to subclasses through GetCancellationToken;
        /// it is cancelled on disconnect or dispose.
        /// </summary>
        private CancellationTokenSource abortCancellationTokenSource;

        public abstract string Name { get; }

        protected bool IsDisconnected { get; private set; }

        public abstract bool IsOpen { get; }

        protected ClientChannel(Framer framer)
        {
            this.framer = framer;
            if (this.framer != null)
            {
                this.framer.Deframed += this.OnFramerDeframed;
            }

            this.abortCancellationTokenSource = new CancellationTokenSource();
            this.handlers = new EventHandlerList();
        }

        /// <summary>
        /// Moves the Deframed subscription to the new framer so only it feeds OnReceived; partial
        /// bytes buffered in the old framer stay there, and null switches to raw pass-through.
        /// </summary>
        public void SetFramer(Framer framer)
        {
            if (this.framer != null)
            {
                this.framer.Deframed -= this.OnFramerDeframed;
            }

            this.framer = framer;
            if (this.framer != null)
            {
                this.framer.Deframed += this.OnFramerDeframed;
            }
        }

        public event ReceivedEventHandler Received
        {
            add { this.handlers.AddHandler(RECEIVED_EVENT, value); }
            remove { this.handlers.RemoveHandler(RECEIVED_EVENT, value); }
        }

        public event EventHandler Disconnected
        {
            add { this.handlers.AddHandler(DISCONNECTED_EVENT, value); }
            remove { this.handlers.RemoveHandler(DISCONNECTED_EVENT, value); }
        }

        protected void AddHandler(object key, Delegate value)
        {
            this.handlers.AddHandler(key, value);
        }

        protected void RemoveHandler(object key, Delegate value)
        {
            this.handlers.RemoveHandler(key, value);
        }

#pragma warning disable S3218
        protected T GetHandler<T>(object key)
            where T : class
        {
            return this.handlers[key] as T;
        }
#pragma warning restore S3218

        protected byte[] FrameIt(byte[] data)
        {
            if (this.framer != null)
            {
                return this.framer.FrameIt(data);
            }

            return data;
        }

        /// <summary>
        /// Returns false without sending when the subclass reports the channel closed or
        /// NotifyDisconnected has already run.
        /// </summary>
        public async Task<bool> SendAsync(byte[] data)
        {
            if (!this.IsOpen || this.IsDisconnected)
            {
                Logger.Log($"ClientChannel.SendAsync. Channel not open. IsOpen: {this.IsOpen}, isDisconnected: {this.IsDisconnected}", LogKeyword.ERROR);
                return false;
            }

            return await this.OnSendAsync(this.FrameIt(data), this.abortCancellationTokenSource.Token).SuppressContextFlow();
        }

        protected abstract Task<bool> OnSendAsync(byte[] data, CancellationToken cancellationToken);

        public bool IsReceiving { get; protected set; }

        /// <summary>
        /// Repeated calls while receiving do nothing; since IsReceiving takes OnReceive's result, a
        /// false return lets a later call try again.
        /// </summary>
        public void Receive()
        {
            if (this.IsReceiving)
            {
                return;
            }

            this.IsReceiving = this.OnReceive();
        }

        protected abstract bool OnReceive();

        /// <summary>
        /// Without a framer the slice is copied out and raised as one message, e.g. offset 10 and
        /// length 20 give bytes 10 to 29 of data; with one, only completed packets come back
        /// through OnFramerDeframed.
        /// </summary>
        protected void ProcessReceived(byte[] data, int offset, int length)
        {
            if (this.framer != null)
            {
                this.framer.Copy(data, offset, length);
            }
            else
            {
                this.OnReceived(data.Skip(offset).Take(length).ToArray());
            }
        }

        protected virtual void OnReceived(byte[] data)
        {
            this.NotifyReceived(data);
        }

        protected void NotifyReceived(byte[] data)
        {
            // Subscriber exceptions are logged, not rethrown, so they do not reach the caller that
            // delivered the bytes.
            try
            {
                this.GetHandler<ReceivedEventHandler>(RECEIVED_EVENT)?.Invoke(this, data);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ClientChannel), nameof(this.NotifyReceived), ex);
            }
        }

        private void OnFramerDeframed(object sender, byte[] data)
        {
            this.OnReceived(data);
        }

        public async Task DisconnectAsync()
        {
            Logger.LogInformation(nameof(ClientChannel), nameof(DisconnectAsync), $"IsOpen: {this.IsOpen}");
            // OnDisconnectAsync failures are only logged, so NotifyDisconnected runs whether or
            // not the subclass shut down cleanly.
            try
            {
                await this.OnDisconnectAsync().SuppressContextFlow();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ClientChannel), nameof(DisconnectAsync), ex);
            }

            this.NotifyDisconnected();
        }

        protected abstract Task OnDisconnectAsync();

        protected void NotifyDisconnected()
        {
            Logger.LogInformation(nameof(ClientChannel), nameof(this.NotifyDisconnected), $"IsOpen: {this.IsOpen}, IsDisconnected: {this.IsDisconnected}");
            if (this.IsDisconnected)
            {
                return;
            }

            // Set before any handler runs, so a handler that triggers another disconnect returns
            // early instead of raising the event twice.
            this.IsDisconnected = true;
#pragma warning disable S2485
            try
            {
                try
                {
                    (this.handlers[DISCONNECTED_EVENT] as EventHandler)?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    // Cancelling in finally aborts pending sends even if a Disconnected handler
                    // throws; Cancel(true) lets the first callback exception escape to the outer
                    // catch, which logs it.
                    if (!this.abortCancellationTokenSource.IsCancellationRequested)
                    {
                        this.abortCancellationTokenSource.Cancel(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ClientChannel), nameof(this.NotifyDisconnected), ex);
            }
#pragma warning restore S2485
        }

        protected CancellationToken GetCancellationToken()
        {
            return this.abortCancellationTokenSource?.Token ?? CancellationToken.None;
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // Only the first call reaches Dispose(bool).
            if (!this.IsDisposed)
            {
                this.Dispose(true);
            }
        }

        /// <summary>
        /// Cancels before disposing the source so waiting operations see cancellation, then stops
        /// reporting receiving and drops all subscriptions; any failure is logged rather than
        /// thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.IsDisposed = true;
#pragma warning disable S2952
            try
            {
                if (!this.abortCancellationTokenSource.IsCancellationRequested)
                {
                    this.abortCancellationTokenSource.Cancel(true);
                }

                this.IsReceiving = false;
                this.handlers.Dispose();
                this.abortCancellationTokenSource.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ClientChannel), nameof(this.Dispose), ex);
            }
#pragma warning restore S2952
        }
    }
}
