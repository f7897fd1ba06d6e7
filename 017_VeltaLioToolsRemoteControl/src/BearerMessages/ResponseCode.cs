namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Represents response code for Remote Control individual classes.
    /// </summary>
    public enum ResponseCode : byte
    {
        /// <summary>
        /// Zero is ACCEPTED here, unlike AlertCode where ACCEPTED is 1.
        /// </summary>
        ACCEPTED = 0,

        REJECTED = 1,

        DENIED = 2,

        // Names the remote control tool uses.
        Accepted = ACCEPTED,

        Rejected = REJECTED
    }
}
