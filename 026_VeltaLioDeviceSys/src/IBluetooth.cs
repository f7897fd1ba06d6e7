namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// The device's Bluetooth radio; no member is reported yet.
    /// </summary>
    public interface IBluetooth
    {
    }
}
