namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// ApplyCapability response code
    /// </summary>
    public enum ApplyCapabilityResponseCode : byte
    {
        /// <summary>
        /// No zero member, so a default value of this type matches neither code.
        /// </summary>
        Accepted = 1,

        Rejected = 2
    }
}
