namespace VeltaLio.Device.Tools.Diagnostics
{
    /// <summary>
    /// Event ids the remote shell raises (and the controller raises for it), with the same values
    /// as the file manager's, so the controller treats them alike (3 brings the UI forward).
    /// </summary>
    public enum RemoteShellEventIds
    {
        /// <summary>
        /// The console asked for the shell's feature capability.
        /// </summary>
        Connected = 2,

        /// <summary>
        /// The shell tool is authenticated.
        /// </summary>
        Authenticate = 3,

        /// <summary>
        /// The device disconnects the shell tool.
        /// </summary>
        Disconnect = 4,

        /// <summary>
        /// The shell tool's link is down.
        /// </summary>
        LinkDown = 100,

        /// <summary>
        /// The shell tool's link is up.
        /// </summary>
        LinkUp = 101
    }
}
