namespace VeltaLio.Net
{
    using System;
    using System.ComponentModel;
    using VeltaLio.Diagnostics;

    /// <summary>
    /// Base of a server channel: raises ChannelConnected for each client channel and Closed once
    /// the server closes.
    /// </summary>
    /// <typeparam name="TChannel">The client channel type the server hands out.</typeparam>
    public abstract class ServerChannel<TChannel> : IServerChannel where TChannel : IChannel
    {
        private static readonly object CONNECTED_EVENT = new object();
        private static readonly object CLOSED_EVENT = new object();
        private readonly EventHandlerList handlers = new EventHandlerList();

        public abstract bool IsOpen { get; }

        public bool IsDisposed { get; private set; }

        public event ChannelEventHandler ChannelConnected
        {
            add { this.handlers.AddHandler(CONNECTED_EVENT, value); }
            remove { this.handlers.RemoveHandler(CONNECTED_EVENT, value); }
        }

        public event EventHandler Closed
        {
            add { this.handlers.AddHandler(CLOSED_EVENT, value); }
            remove { this.handlers.RemoveHandler(CLOSED_EVENT, value); }
        }

        protected void AddHandler(object key, Delegate value)
        {
            this.handlers.AddHandler(key, value);
        }

        protected void RemoveHandler(object key, Delegate value)
        {
            this.handlers.RemoveHandler(key, value);
        }

        protected T GetHandler<T>(object key)
            where T : class
        {
            return this.handlers[key] as T;
        }

        protected virtual void OnChannelConnected(IChannel channel)
        {
            try
            {
                this.GetHandler<ChannelEventHandler>(CONNECTED_EVENT)?.Invoke(this, channel);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ServerChannel<TChannel>), nameof(this.OnChannelConnected), ex);
            }
        }

        protected virtual void OnClose()
        {
            try
            {
                this.GetHandler<EventHandler>(CLOSED_EVENT)?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ServerChannel<TChannel>), nameof(this.OnClose), ex);
            }
        }

        public void Close()
        {
            if (this.IsOpen)
            {
                this.OnClose();
            }
        }

        public void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.Close();
            this.IsDisposed = true;
            this.handlers.Dispose();
        }
    }
}
