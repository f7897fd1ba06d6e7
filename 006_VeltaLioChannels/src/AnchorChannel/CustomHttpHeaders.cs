/*
 * Shared names for the custom HTTP headers that carry correlation, tracing, device, client version
 * and API version details, kept in one place so every caller spells them alike.
 */
namespace VeltaLio.Channels.AnchorChannel
{
    public static class CustomHttpHeaders
    {
        public static readonly string EMMID = "x-assist-correlationid";
        public static readonly string OS = "x-assist-device-info-os";
        public static readonly string Make = "x-assist-device-info-make";
        public static readonly string Model = "x-assist-device-info-model";
        public static readonly string OSVersion = "x-assist-device-info-osversion";
        public static readonly string ClientVersion = "x-assist-version";
        public static readonly string TraceCorrelationId = "x-assist-trace-correlationid";
        public static readonly string TraceSource = "x-assist-trace-source";
        /// <summary>
        /// The standard HTTP Authorization header sits beside the custom ones so that all header
        /// names come from this class.
        /// </summary>
        public static readonly string Authorization = "Authorization";
        public static readonly string ApiVersionHeaderName = "X-Assist-CC-api-version";
        public static readonly string PreEnrollApiVersion = "2.0";
    }
}
