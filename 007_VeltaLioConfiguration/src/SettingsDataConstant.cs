namespace VeltaLio.Configuration
{
    /// <summary>
    /// A data constant to fetch the data from settings data-container
    /// </summary>
    public static class SettingsDataConstant
    {
        /// <summary>
        /// The value indicates an instance of an push notification subscription, either an URI or a device token.
        /// </summary>
        public const string PushNotificationHandle = "PushNotificationHandle";

        /// <summary>
        /// The flag indicates whether terms need to be accepted or not.
        /// </summary>
        public const string TermsAccepted = "TermsAccepted";

        /// <summary>
        /// Specifies whether the remote support session must be seamless or not.
        /// </summary>
        public const string SupportAttendedMode = "SupportAttendedMode";
    }
}
