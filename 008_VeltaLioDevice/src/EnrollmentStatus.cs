namespace VeltaLio.Device
{
    /// <summary>
    /// Starts at 1, so a default (zero) value matches neither member.
    /// </summary>
    public enum EnrollmentStatus
    {
        NotRegistered = 1,
        Registered,

        /// <summary>
        /// The names the agent and its service use for the same two states.
        /// </summary>
        Success = Registered,
        Enrolled = Registered,
        Connected = Registered,
        Failed = NotRegistered,
        NotEnrolled = NotRegistered,
    }
}
