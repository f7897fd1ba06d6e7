namespace VeltaLio.Tools
{
    /// <summary>
    /// Module ids of the tools the agent registers.
    /// </summary>
    public enum ToolIdentifier : ushort
    {
        RemoteControl = ModuleIdentifiers.DevRemoteControl,
        FileManager = ModuleIdentifiers.DevFileManager,
        RemoteShell = ModuleIdentifiers.DevRemoteShell
    }

    /// <summary>
    /// Connection mode of a tool request that names none (CONNECTION_MODE absent). Zero is not a
    /// ConnectionMode, so the authenticator decides attended or unattended from the device.
    /// </summary>
    public enum DeviceConnectionMode : ushort
    {
        DESKTOP = 0
    }
}
