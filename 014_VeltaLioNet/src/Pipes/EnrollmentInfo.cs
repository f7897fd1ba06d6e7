namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// The enrollment state the agent reports over the pipe for the "enrollmentinfo" action.
    /// </summary>
    public class EnrollmentInfo
    {
        public string AnchorUrl { get; set; }

        public bool IsEnrolled { get; set; }

        public int ConnectionType { get; set; }

        public int DeviceOwnership { get; set; }

        public string TenantId { get; set; }
    }
}
