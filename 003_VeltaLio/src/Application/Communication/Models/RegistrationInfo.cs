namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// Registration data sent with "register" and returned by the hub; the property names are the
    /// JSON names both sides use.
    /// </summary>
    public class RegistrationInfo
    {
        public string Server { get; set; }
        public string TenantId { get; set; }
        public string EmmId { get; set; }
        public int DeviceOwnership { get; set; }
        public string EnrollmentId { get; set; }
        public string EnrollmentPin { get; set; }
    }
}
