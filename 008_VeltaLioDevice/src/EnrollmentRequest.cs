/*
 * Carries a device identifier, an alternate identifier and an identity token for EnrollAsync; all
 * three stay null until assigned.
 */
namespace VeltaLio.Device
{
    public class EnrollmentRequest
    {
        public EnrollmentRequest()
        {
        }

        public string DeviceIdentifier { get; set; }
        public string AlternateIdentifier { get; set; }
        public string IdentityToken { get; set; }
    }
}
