namespace VeltaLio.Application.Communication.Messages
{
    /// <summary>
    /// participantType
    /// </summary>
    public enum ParticipantType
    {
        /// <summary>
        /// Device 
        /// </summary>
        Device = 0,

        /// <summary>
        /// Host - the user interacting with device
        /// </summary>
        Host = 1,

        /// <summary>
        /// Anonymous guest
        /// </summary>
        AnonymousGuest = 2,

        /// <summary>
        /// Current definition of attendees
        /// </summary>
        AuthorizedGuest = 3,
    }
}
