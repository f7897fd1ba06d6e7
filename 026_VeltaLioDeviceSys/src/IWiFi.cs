namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// The device's Wi-Fi radio; no member is reported yet.
    /// </summary>
    public interface IWiFi
    {
    }
}
