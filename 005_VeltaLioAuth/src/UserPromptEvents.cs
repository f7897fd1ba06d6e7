namespace VeltaLio.Auth
{
    using System;

    /// <summary>
    /// User notification types need to be similar to UserNotificationType in UserConsent.cs
    /// </summary>
    public enum UserNotificationType
    {
        /// <summary>
        /// The bit that marks a prompt the user must answer; 2 is not defined here.
        /// </summary>
        ModalDialog = 1,

        /// <summary>
        /// Values must stay equal to UserNotificationType in UserConsent.cs.
        /// </summary>
        PrivacyScreenWithUserConsent = 3,
        PrivacyScreenWithoutUserConsent = 4,
        ServiceRequestUserConsentScreen = 5,
        ServiceNotificationWithoutUserConsent = 6,
        PinPrompt = 7,

        /// <summary>
        /// The names the prompts go by elsewhere.
        /// </summary>
        ServiceNotificationWithUserConsentScreen = PrivacyScreenWithUserConsent,
        ServiceNotificationWithoutUserConsentScreen = ServiceNotificationWithoutUserConsent,
        EnterAccessCode = PinPrompt,
    }

    /// <summary>
    /// Modal Dialog User response
    /// </summary>
    public enum ModalDialogResponse
    {
        /// <summary>
        /// Default value (0), for when the user has not answered yet.
        /// </summary>
        None,
        Accept,
        Deny,

        /// <summary>
        /// The names the answers go by in the agent and its user interface.
        /// </summary>
        ALLOW = Accept,
        DENY = Deny,
        Approved = Accept,
        Denied = Deny,
        Canceled = None
    }

    /// <summary>
    /// Authentication Response Codes.
    /// </summary>

    public enum AuthenticationResponseCode
    {
        /// <summary>
        /// Authentication succeeded.
        /// </summary>
        Success = 200,
        /// <summary>
        /// Authentication needed.
        /// </summary>
        AuthNeeded = 401,
        /// <summary>
        /// Forbidden.
        /// </summary>
        Forbidden = 403,

        /// <summary>
        /// The names the protocol stack uses.
        /// </summary>
        AuthenticationSuccess = Success,
        NotAuthenticated = AuthNeeded,
    }

    /// <summary>
    /// Pin Challenge Originator
    /// </summary>
    public enum PinOriginator
    {
        /// <summary>
        /// Explicit values, since the originator is sent inside PinChallengeRequest.
        /// </summary>
        Console = 0,
        Agent = 1,

        /// <summary>
        /// The side that is not the agent: the technician's console.
        /// </summary>
        Host = Console
    }

    /// <summary>
    /// Event arguments for user prompt
    /// </summary>
    public class UserPromptEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor for user prompt event
        /// </summary>
        /// <param name="moduleId">module id</param>
        /// <param name="notificationType">type of notification</param>
        public UserPromptEventArgs(ushort moduleId, UserNotificationType notificationType)
        {
            this.ModuleId = moduleId;
            this.NotificationType = notificationType;
        }

        /// <summary>
        /// Module Id
        /// </summary>
        public ushort ModuleId { get; }

        /// <summary>
        /// User Notification type
        /// </summary>
        public UserNotificationType NotificationType { get; }

        /// <summary>
        /// Is this a modal notification
        /// </summary>
        public bool IsModal { get { return this.NotificationType.IsModal(); } }
    }

    /// <summary>
    /// User prompt event delegate
    /// </summary>
    /// <param name="sender">The sender of the user prompt</param>
    /// <param name="e">Event arguments for this event</param>
    /// <returns>Response from user</returns>
    public delegate ModalDialogResponse UserPromptEventHandler<T>(object sender, T e);

    /// <summary>
    /// Generate client secret event delegate
    /// </summary>
    public delegate bool GenerateClientSecretEventHandler(object sender, GenerateClientSecretEventArgs e);
}
