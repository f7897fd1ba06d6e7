namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// The device's display adapters; no member is reported yet.
    /// </summary>
    public interface IDisplayAdapters
    {
    }
}
