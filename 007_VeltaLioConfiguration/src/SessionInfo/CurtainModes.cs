namespace VeltaLio.Configuration.SessionInfo
{
    /// <summary>
    /// The current curtain mode state.
    /// </summary>
    [System.Flags]
    public enum CurtainModes : ushort
    {
        /// <summary>
        /// No curtain mode is enabled.
        /// </summary>
        None = 0,
        /// <summary>
        /// The overlay is enabled. So the current client app will be shown with a white screen and a logo in the center.
        /// </summary>
        OverlayEnabled = 1,
        /// <summary>
        /// Disables operator's keyboard and mouse input to be sent to the remote device.
        /// </summary>
        InputDisabled = 2,
        /// <summary>
        /// Curtain mode should additionally lock the windows in device remote.
        /// </summary>
        LockDeviceInDR = 4
    }
}
