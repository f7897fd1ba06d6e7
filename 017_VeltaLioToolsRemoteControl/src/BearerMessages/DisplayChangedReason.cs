namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Types of reason for display changed message
    /// </summary>
    public enum DisplayChangedReason : byte
    {
        /// <summary>
        /// Zero is the default when no reason is given.
        /// </summary>
        Unknown = 0,

        Attached = 1,

        Removed = 2,

        Reset = 3,

        // The display's settings changed; handled like a reset.
        SettingsChanged = 4
    }
}
