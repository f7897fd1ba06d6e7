/*
 * Declares a disposable server channel that reports whether it is open and raises events when a
 * channel connects and when it closes; the generic form adds a connected event typed to its
 * channel.
 */
using System;

namespace VeltaLio.Net
{
    /// <summary>
    /// The interface for a Server channel.
    /// </summary>
    public interface IServerChannel : IDisposable
    {
        event ChannelEventHandler ChannelConnected;
        event EventHandler Closed;

        bool IsOpen { get; }
    }

    public interface IServerChannel<TChannel> : IServerChannel where TChannel : IChannel
    {
        event ChannelEventHandler<TChannel> ChannelConnected;
    }
}
