namespace VeltaLio.Device
{
    /// <summary>
    /// Setting names are dotted, lower-case paths grouped by prefix, so changing a string breaks
    /// lookup of values already stored under the old name.
    /// </summary>
    public static class ConfigurationKeys
    {
        public static class Registration
        {
            /// <summary>
            /// Registration keys share the "device.register." prefix; identifiers sit under
            /// ".identifiers.".
            /// </summary>
            public static readonly string ForceEnroll = "device.register.forceenroll";
            public static readonly string Server = "device.register.server";
            public static readonly string Certificate = "device.register.server.certificate";
            public static readonly string TenantId = "device.register.identifiers.tenantid";
            public static readonly string EmmId = "device.register.identifiers.emmid";
        }

        public static class Connection
        {
            public static readonly string AuthenticationMode = "device.connect.mode.auth";
            public static readonly string PrivacyMode = "device.connect.mode.privacy";
        }
    }
}
