namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// Exposes the connected wireless network for the current WLAN connection.
    /// </summary>
    public interface IWlanConnection
    {
        /// <summary>
        /// Gets the connected SSID.
        /// </summary>
        /// <returns>Value for decrypted (clear) SSID value of the the connected WLAN.</returns>
        string GetConnectedSsid();
    }
}
