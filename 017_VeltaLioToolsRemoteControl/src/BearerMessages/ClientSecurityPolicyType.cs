namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// This represents client security policy types available.
    /// This will defines what type of security policy lists will be sent by Client.
    /// </summary>
    public enum ClientSecurityPolicyType : byte
    {
        /// <summary>
        /// Values 4 and 5 are unused; the audit markers bracket a range with a start and end code.
        /// </summary>
        None = 0,

        BlackList = 1,

        ACL = 2,

        WhiteList = 3,

        Audit_Start = 6,

        Audit_End = 7,

        // Notices the remote control tool shows while a feature waits for the user's consent,
        // and while the screen is only viewed.
        Authentication = 8,

        View = 9,

        PhiOrPciNotRequested = View
    }
}
