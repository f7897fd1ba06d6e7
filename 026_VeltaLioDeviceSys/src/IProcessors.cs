namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// The device's processors; no member is reported yet.
    /// </summary>
    public interface IProcessors
    {
    }
}
