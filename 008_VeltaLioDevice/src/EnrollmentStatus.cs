namespace VeltaLio.Device
{
    /// <summary>
    /// Starts at 1, so a default (zero) value matches neither member.
    /// </summary>
    public enum EnrollmentStatus
    {
        NotRegistered = 1,
        Registered,
    }
}
