namespace VeltaLio.Channels.AnchorChannel
{
    /// <summary>
    /// These are custom HTTP header names that carry device details. HTTP treats header names as
    /// case-insensitive.
    /// </summary>
    internal class CustomHTTPHeaders
    {
        internal static readonly string EMMID = "x-assist-correlationid";
        internal static readonly string OS = "x-assist-device-info-os";
        internal static readonly string Make = "x-assist-device-info-make";
        internal static readonly string Model = "x-assist-device-info-model";
        internal static readonly string OSVersion = "x-assist-device-info-osversion";
        internal static readonly string ClientVersion = "x-assist-version";
    }
}
