using VeltaLio.Device;
using VeltaLio.Device.Sys;

namespace VeltaLio.Tools
{
    /// <summary>
    /// The device a ToolsController serves: its enrollment and its environment. The enrollment
    /// values are read on each access, so a reload shows at once.
    /// </summary>
    public class DeviceObject
    {
        public DeviceObject(IEnrollmentInfo enrollment, IEnvironment environment)
        {
            Enrollment = enrollment;
            Environment = environment;
        }

        public IEnrollmentInfo Enrollment { get; }

        public IEnvironment Environment { get; }

        public string Uuid => Enrollment?.Uuid;

        public string AlternativeDeviceId => Enrollment?.AlternativeDeviceId;

        public bool IsEnrolled => Enrollment?.IsEnrolled ?? false;

        /// <summary>
        /// The system's own identifier; the EMM id is Enrollment.DeviceId.
        /// </summary>
        public string DeviceId => Environment?.SystemInformation?.Identifier;
    }
}
