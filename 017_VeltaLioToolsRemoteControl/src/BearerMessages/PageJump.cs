namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Page jump option.
    /// </summary>
    public enum PageJump : byte
    {
        /// <summary>
        /// Stored as a byte, with zero meaning disabled by default.
        /// </summary>
        Disable = 0,

        Enable = 1
    }
}
