namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    using System;

    /// <summary>
    /// Curtain mode enum. Values can or'ed to indicate which features are independently supported
    /// </summary>
    [Flags]
    public enum CurtainModes : UInt16
    {
        /// <summary>
        /// Flags backed by UInt16; modes combine by OR, so each new member needs its own unused
        /// bit.
        /// </summary>
        None = 0,
        /// <summary>
        /// Overlay is enabled. If off, clients MUST NOT set OverlayActive in VideoFrameMessage.
        /// </summary>
        OverlayEnabled = 0x01,
        /// <summary>
        /// Input is disabled - evaluated on ExtendMessagePayload before processing further
        /// </summary>
        InputDisabled = 0x02,

        /// <summary>
        /// Next free bit is 0x08; for example OverlayEnabled | InputDisabled sends 0x03.
        /// </summary>
        LockDeviceInDR = 0x04
    }
}
