namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// The device's network adapters; no member is reported yet.
    /// </summary>
    public interface INetworkAdapters
    {
    }
}
