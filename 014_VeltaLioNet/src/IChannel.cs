using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace VeltaLio.Net
{
    /// <summary>
    /// EventHandler for a SocketReceivedEventHandler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data"></param>
    /// <param name="remoteEndPoint"></param>
    public delegate void SocketReceivedEventHandler(object sender, byte[] data, EndPoint remoteEndPoint);

    /// <summary>
    /// EventHandler for a ReceivedEventHandler for T type.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data"></param>
    /// <typeparam name="T"></typeparam>
    public delegate void ReceivedEventHandler<in T>(object sender, T data);

    /// <summary>
    /// EventHandler for a ReceivedEventHandler for byte[] data type.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data"></param>
    public delegate void ReceivedEventHandler(object sender, byte[] data);

    /// <summary>
    /// EventHandler for a DeframedEventHandler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="data"></param>
    public delegate void DeframedEventHandler(object sender, byte[] data);

    /// <summary>
    /// EventHandler for a ChannelEventHandler.
    /// </summary>
    /// <typeparam name="TChannel"></typeparam>
    /// <param name="sender"></param>
    /// <param name="channel"></param>
    public delegate void ChannelEventHandler<in TChannel>(object sender, TChannel channel) where TChannel :IChannel;

    /// <summary>
    /// EventHandler for a ChannelEventHandler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="channel"></param>
    public delegate void ChannelEventHandler(object sender, IChannel channel);

    /// <summary>
    /// Indicates that a client must authenticate for a proxy host
    /// </summary>
    public interface IProxy
    {
        bool CheckProxyConfiguration(string host, int port, out Socket socket);
    }

    /// <summary>
    /// Represents an interface for IChannel types.
    /// </summary>
    public interface IChannel : IDisposable
    {
        string Name { get; }
        bool IsOpen { get; }

        Task<bool> SendAsync(byte[] data);

        event ReceivedEventHandler Received;

        void Receive();
        bool IsReceiving { get; }
        bool IsDisposed { get; }
    }

    /// <summary>
    /// Represents an interface for IChannel types.
    /// </summary>
    public interface IChannel<TData> : IChannel
    {
        new event ReceivedEventHandler<TData> Received;

        new Task<bool> SendAsync(TData data);
    }
}
