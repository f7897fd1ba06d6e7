/*
 * Declares the shared vocabulary of a tool-session protocol stack: enums for session, link and
 * message states, delegate signatures, and interfaces with no implementations. The interfaces nest
 * by their member types. IApListener hands out an IClientToolManager per ushort tool id. That
 * manager's Tool property yields an IClientTool, which is an ITool. ITransportChannel reports raw
 * bytes through OnDataReceived, and an IBearerMessageProcessor turns a byte array into a
 * BearerMessage. ModuleId appears as a ushort on ITool, IClientToolManager and ITransportChannel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools
{
    /// <summary>
    /// Members count up from zero: Idle 0, Setup 1, Open 2, Suspend 3.
    /// </summary>
    public enum SessionManagerState
    {
        Idle,
        Setup,
        Open,
        Suspend,
        // Names the agent's controller uses.
        NONE = Idle,
        SUSPENDED = Suspend
    }
}

namespace VeltaLio.Tools.Messages
{
    /// <summary>
    /// Backed by a byte, so every value fits in one byte. The explicit numbers keep each member's
    /// value fixed even if members are reordered.
    /// </summary>
    public enum DataEncoding : byte
    {
        Default = 0,
        ASCII = 1,
        UTF7 = 2,
        UTF8 = 3,
        UTF32 = 4,
        Unicode = 5,
        BigEndianUnicode =6
    }

    public enum CompressionAlgorithm : byte
    {
        None = 0,
        GZip =1,
        // Names callers use for the values above.
        NONE = None,
        NoCompression = None,
        GZIP = GZip,
        Gzip = GZip,
        CompressionGZIP = GZip
    }

    public enum BearerMsgType : byte
    {
        /// <summary>
        /// REQUEST, RESPONSE and POST take 1, 2 and 3 by implicit increment after NONE = 0. Each
        /// alias below maps onto one of those three values.
        /// </summary>
        NONE = 0,
        REQUEST,
        RESPONSE,
        POST,
        // Names callers use for the values above.
        GET = REQUEST,
        GET_REQUEST = REQUEST,
        Request = REQUEST,
        GET_RESPONSE = RESPONSE,
        Response = RESPONSE,
        Post = POST
    }

    public interface IBearerMessageProcessor
    {
        /// <summary>
        /// Builds a BearerMessage from one raw byte array. IClientTool.CreateBearerMessageProcessor
        /// supplies the instance.
        /// </summary>
        BearerMessage ProcessMessage(byte[] data);
    }

    public enum SignalCode : byte
    {
        /// <summary>
        /// Implicit numbering runs from ACK = 0 to RECONNECT = 12, so 13 has no name. MESSAGE
        /// restarts at 14 and AUDIT follows as 15. TOOL_JOIN_REQ = 20, TOOL_TRANSFER_REQ = 21 and
        /// NEG_REQ = 32, so Enum.IsDefined is false for the gaps between them.
        /// </summary>
        ACK,
        NAK,
        ERROR,
        GET,
        SET,
        BoS,
        PEER_CONNECT_REQ,
        TOOL_SVC_REQ,
        PEER_DISCONNECT,
        TOOL_SVC_DISCONNECT,
        AUTH,
        ALERT,
        RECONNECT,
        MESSAGE = 14,
        AUDIT,
        TOOL_JOIN_REQ = 20,
        TOOL_TRANSFER_REQ,
        NEG_REQ = 32,
        // Names the agent's controller uses: a GET query's message and a session chat message.
        GET_MESSAGE = GET,
        SESSION_CHAT = MESSAGE
    }
    
    public delegate void SessionMessageEventHandler(object sender, SignalMessage message);

    public interface IBearerMessageListener
    {
        void OnBearerMessagReceived(BearerMessage bearerMsg);
    }
}

namespace VeltaLio.Tools.ProtocolStack
{
    public delegate void SessionCreatedDelegate();
    public delegate void SessionReleasedDelegate();
    public delegate void SessionSuspendedDelegate();

    public delegate void SessionMessageReceivedDelegate(SignalMessage sigMessage);

    /// <summary>
    /// Backed by an int with values IDLE 0 through CLEANUP 3. Its third and fourth states differ
    /// from SessionManagerState's Open and Suspend.
    /// </summary>
    public enum SessionState : int
    {
        IDLE,
        SETUP,
        OPEN,
        CLEANUP
    } 

    public interface IApListener: IDisposable
    {
        #region === EVENTS ===
        event SessionCreatedDelegate SessionCreated;
        event SessionMessageReceivedDelegate SessionMessageReceived;
        event SessionReleasedDelegate SessionReleased;
        event SessionSuspendedDelegate SessionSuspended;
        event EventHandler<ITool> ToolCreated;
        event EventHandler<ITool> ToolClosed;
        #endregion
        
        // Properties
        string SessionHandle { get; }
        ushort DeviceMode { get; }
        SessionRequestOptions SessionRequestOptions { get; }

        /// <summary>
        /// Returns tool ids as ushort, the same type GetToolManager takes.
        /// </summary>
        IEnumerable<ushort> GetConnectedTools();

        // Open Session
        void OpenSession();

        void ReOpenSession();

        // Process signal message responses
        Task ProcessQueryResponseAsync(SignalMessage signalMsg);

        Task SendChatSignalMessageAsync(SignalMessage chatMsg);

        // sending signal messages 
        Task<bool> RelaySignalAsync(SignalMessage signalMsg);
        IClientToolManager GetToolManager(ushort toolId);
        
    }

    
    public interface INotifyEvent
    {
        #region === EVENTS ===
        event EventHandler<NotifyEventArgs> Event;
        #endregion
    }

    public interface ITool : INotifyEvent, IDisposable
    {
        event EventHandler StateChanged;

        string SessionHandle { get; }
        ushort ModuleId { get; }
        bool IsActive { get; }
        Task<bool> SendAlertAsync(int alertCode);
        Task<bool> SendSignalAsync(SignalMessage signalMessage);
        Task DisconnectAsync();
    }
}

namespace VeltaLio.Tools.ProtocolStack
{
    /// <summary>
    /// Pairs one IClientTool (Tool) with its sending paths: signals, relayed signals, alert codes
    /// and whole BearerMessages. Each path reports its outcome as a Task&lt;bool&gt;.
    /// </summary>
    public interface IClientToolManager: IDisposable
    {
        Task<bool> SendSignalAsync(SignalMessage msg);

        void Suspended();
        // === PROPERTIES ===

        string SessionHandle { get; }
        ushort ModuleId { get; }

        bool IsActive { get; }

        bool IsTSRAuthentication { get; }
        Task<bool> RelaySignalAsync(SignalMessage msg);

        Task<bool> SendAlertCodeAsync(int alertCode);
        
        Task<bool> SendAsync(BearerMessage msg);

        IClientTool Tool { get; }

        Task<bool> SendAlertCodeInMessageAsync(int alertCode);
    }


    /// <summary>
    /// Extends ITool with callbacks for received messages, link up, link down and close. It also
    /// supplies the processor that decodes incoming bytes.
    /// </summary>
    public interface IClientTool: ITool
    {
        IBearerMessageProcessor CreateBearerMessageProcessor();

        void OnMessageReceived(BearerMessage msg);
        void OnLinkDown();
        void OnLinkUp();
        void OnClose();
    }

}

namespace VeltaLio.Tools.ProtocolStack.LinkLayer
{
    /// <summary>
    /// Adds connection setup to a transport channel, with one overload taking an address and port
    /// and one taking only an identifier. The outcome arrives through the ConnectionResult event
    /// rather than as a return value.
    /// </summary>
    public interface IClientTransportChannel : ITransportChannel, IDisposable
    {
        event OnChannelConnectionResultDelegate ConnectionResult;

        void Connect(string ipAddress, int port, object objectIdentifier);

        void Connect(object objectIdentifier);
    }

    /// <summary>
    /// Null is 0 and Open is 1.
    /// </summary>
    public enum LinkLayerState : int
    {
        Null,
        Open,
    }

    public delegate void OnChannelDisconnectedDelegate(object sender, object objectIdentifier);
    public delegate void OnChannelConnectionResultDelegate(object sender, object objectIdentifier, ConnectionEventResult result);

    public delegate void OnDataReceivedDelegate(object sender, byte[] ReceivedData, object objectIdentifier);

    public interface ITransportChannel : IDisposable
    {
        event OnDataReceivedDelegate OnDataReceived;
        event OnChannelDisconnectedDelegate OnChannelDisconnected;

        /// <summary>
        /// Identifier, LinkType and ModuleId are settable, so a channel can be labelled after it is
        /// created.
        /// </summary>
        string Identifier { get; set; }

        byte LinkType { get; set; }

        ushort ModuleId { get; set; }

        bool IsOpen { get; }

        long BytesTransferred { get; }
        long BytesReceived { get; }
        string RemoteAddress { get; }
        DateTime ConnectedTime { get; }
        DateTime DisconnectedTime { get; }
        void DisableFraming();

        void BeginDataRead();
        
        Task<bool> SendDataAsync(byte[] data);

        void Disconnect();
        void ClearBufferedData();
        void SetRecvBufferSize(int recvBufferSize);

        void BindTransport(ITransportChannel chToBind);
        void UnbindTransport(ITransportChannel tch);
    }


    public delegate void LinkActivatedDelegate(object callbackobject);

    public delegate void LinkActivationFailedDelegate(string errMessage, object callbackobject);

    public delegate void LinkDeactivatedDelegate(object callbackobject);

    public delegate void OnLinkDataReceivedDelegate(byte[] data, object callbackobject);

    public enum EnumConnectionResult : int
    {
        Failed,//0
        Connected//1
    }

}
