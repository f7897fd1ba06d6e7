namespace VeltaLio.WPF.CustomControls
{
    /// <summary>
    /// State of a tool item in the client.
    /// </summary>
    public enum ItemToolState
    {
        start,
        ENABLED
    }

    /// <summary>
    /// The tools the client shows.
    /// </summary>
    public enum ItemToolId
    {
        RemoteControl,
        FileFolder,
        RemoteShell
    }

    /// <summary>
    /// Elevation of a screen-share session.
    /// </summary>
    public enum ItemElevateMode
    {
        Standard
    }

    /// <summary>
    /// What the screen-share play/pause button does when pressed.
    /// </summary>
    public enum ItemToggleButtonMode
    {
        Pause
    }

    /// <summary>
    /// Whether a chat message was sent from this side or received.
    /// </summary>
    public enum ChatMessageType
    {
        Send,
        Receive
    }
}
