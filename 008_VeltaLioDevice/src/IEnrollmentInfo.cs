/*
 * Describes the enrollment record as read-write properties plus Reload. EnrollmentInfo implements
 * it by mapping each property except State onto a key in a persistent container, while State stays
 * in memory only. Reload refreshes the underlying stored values.
 */
namespace VeltaLio.Device
{
    public interface IEnrollmentInfo
    {
        string AnchorUrl { get; set; }
        int CryptoSuite { get; set; }
        string AlternativeDeviceId { get; set; }
        string DeviceId { get; set; }
        string Uuid { get; set; }
        string Id { get; set; }
        byte[] Key { get; set; }
        string Pin { get; set; }
        bool IsEnrolled { get; set; }
        byte PKOI { get; set; }
        byte PKOID { get; set; }
        string TenantId { get; set; }
        string ServerAlias { get; set; }
        EnrollmentStatus State { get; set; }
        string TinyUrl { get; set; }
        int DeviceOwnership { get; set; }

        void Reload();
    }
}
