namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// The device's display monitors; no member is reported yet.
    /// </summary>
    public interface IDisplayMonitors
    {
    }
}
