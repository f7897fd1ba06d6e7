namespace VeltaLio.Tools.Reachability
{
    /// <summary>
    /// Module ids that signals are addressed to. The device-side ids are the ModuleIdentifiers
    /// codes of the same modules: the listener (0x8000) and the tools it hosts, screen viewer
    /// (remote control), window session (remote shell) and file transfer (file manager).
    /// </summary>
    public enum ModuleId : ushort
    {
        DeviceConnector = ModuleIdentifiers.DevApListener,
        ScreenViewer = ModuleIdentifiers.DevRemoteControl,
        FileTransfer = ModuleIdentifiers.DevFileManager,
        WindowSession = ModuleIdentifiers.DevRemoteShell,
        /// <summary>
        /// The device's hub of tool services, named as the sender of session messages.
        /// </summary>
        ToolSvcHub = ModuleIdentifiers.DevApplicationStub,
        /// <summary>
        /// The server end of the signal link.
        /// </summary>
        ServerConnector = ModuleIdentifiers.SvrConnectionProctor,
        /// <summary>
        /// Every participant of the session.
        /// </summary>
        Broadcast = 0xFFFF
    }
}
