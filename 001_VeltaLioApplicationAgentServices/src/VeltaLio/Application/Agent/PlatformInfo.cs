using System.Runtime.InteropServices;

namespace VeltaLio.Application.Agent
{
    /// <summary>
    /// The platform test of CommunicationService, injectable so a caller can choose the platform.
    /// </summary>
    public interface IPlatformInfo
    {
        bool IsOSPlatform(OSPlatform platform);
    }

    /// <summary>
    /// The runtime's own platform detection.
    /// </summary>
    public class PlatformInfo : IPlatformInfo
    {
        public bool IsOSPlatform(OSPlatform platform) => RuntimeInformation.IsOSPlatform(platform);
    }
}
