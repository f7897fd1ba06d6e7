/*
 * Defines the string action names that label IPC messages. Because these are const, each value is
 * copied into every assembly that references it, so changing one means rebuilding all callers.
 */
namespace VeltaLio.Application.Communication
{
    /// <summary>
    /// UIAgentIPC actions
    /// </summary>
    public static class Actions
    {
        public const string Status = "status";
        public const string Register = "register";
        public const string Connect = "connect";

        public const string Unregister = "unregister";
        public const string EnrollmentInfo = "enrollmentinfo";
        public const string Uninstall = "uninstall";
        public const string LaunchUI = "launchui";
        public const string SwitchDesktop = "switchdesktop";
        public const string SasKeys = "saskeys";
        public const string SessionInfo = "sessioninfo";
        /// <summary>
        /// Like the file and protected entries below, this value uses a dotted prefix rather than a
        /// single bare word.
        /// </summary>
        public const string Bind = "connection.bind";
        public const string Exit = "exit";
        public const string WriteFile = "file.write";
        public const string ReadFile = "file.read";
        public const string WriteProtectedValue = "protected.writevalue";
        public const string ReadProtectedValue = "protected.readvalue";
        public const string CloseAgent = "closeagent";
        public const string CloseUI = "closeui";
        public const string AgentEligibility = "assist.agent.eligibility";
        /// <summary>
        /// This value and the next are mixed case, unlike the lowercase values around them.
        /// </summary>
        public const string ActiveUserSession = "activeUserSession";
        public const string PushNotificationInfo = "pushNotificationInfo";
        public const string OwnershipInfo = "ownershipinfo";
        /// <summary>
        /// This differs from ViewActions.UI_GetLogStatus, whose value is "view.getlogstatus", so
        /// the two are not interchangeable.
        /// </summary>
        public const string GetLogStatus = "getlogstatus";
    }
}
