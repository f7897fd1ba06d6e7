namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// The device's keyboards; no member is reported yet.
    /// </summary>
    public interface IKeyboards
    {
    }
}
