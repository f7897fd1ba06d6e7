namespace VeltaLio.Tools.Messages
{
    /// <summary>
    /// MESSAGE_TYPE values of session messages that are not chat. They share the parameter with
    /// ChatType, so their numbers follow the chat types.
    /// </summary>
    public enum SessionMessageType : ushort
    {
        NOTIFICATION = 5,
        ACKNOWLEDGEMENT = 6
    }

    /// <summary>
    /// MESSAGE_TYPE values of chat messages.
    /// </summary>
    public enum ChatType : ushort
    {
        Plaintext = 1,
        Media = 2,
        Pointer = 3,
        ReadReceipt = 4
    }

    /// <summary>
    /// Ends of a chat or audit signal: the device's session end, the server's controller, and the
    /// technician who operates the controller.
    /// </summary>
    public enum SignalModuleId : ushort
    {
        SESSION = ModuleIdentifiers.DevApListener,
        CONTROLLER = ModuleIdentifiers.SvrConnectionProctor,
        CONTROLLER_OPERATOR = ModuleIdentifiers.ClientAWC
    }
}
