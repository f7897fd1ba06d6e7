namespace VeltaLio.Auth
{
    /// <summary>
    /// The device's operating mode, sent as a byte in the device information.
    /// </summary>
    public enum ManagedMode : byte
    {
        Standard = 0,
        Kiosk = 1,
        EnterpriseManaged = 2
    }
}
