using VeltaLio.Device.Sys;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>Windows Disk Encryption core service.</summary>
    public class DiskEncryption : IDiskEncryption
    {
        /// <summary>Return true if the disk is encrypted.</summary>
        public bool IsEnabled()
        {
            // Always returns false; no disk is checked.
            return false;
        }
    }
}
