namespace VeltaLio.Auth
{
    using VeltaLio.Security;

    /// <summary>
    /// This represents the http header response for the session handle generated in 2.0.
    /// </summary>
    public static class SessionHandleVersion
    {
        /// <summary>
        /// Accept header value that asks the server for the 2.0 session handle response.
        /// </summary>
        public static readonly string RequestAcceptValue = "application/xml;v=2.0";
        /// <summary>
        /// A response version of 1 or below means access lists are not supported.
        /// </summary>
        public static readonly int DefaultApiResponseVersionValue = 1;

        /*
        * When Security Descriptor Api version exists
        * in the response and is greater that DefaultApiResponseVersionValue,
        * then the Security Descriptor is supported by the server.
        */
        public static bool IsSupportedSecurityDescriptorApiVersion(int apiResponseVersion)
        {
            return apiResponseVersion > DefaultApiResponseVersionValue;
        }
    }
}
