/*
 * Picks a platform-specific registration-info provider at runtime and returns it as
 * IRegistrationInfoProvider. The OS checks run in a fixed order: Windows first, then macOS, and
 * any other platform falls to Linux. One factory overload supplies fixed endpoint names, and the
 * other forwards a caller-given pipe name. Both pass the retry count on unchanged to the chosen
 * constructor.
 */
using System.Threading.Tasks;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Diagnostics;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    /// <summary>
    /// An abstract class defining interface for using ipc to get different communication from hub
    /// </summary>
    public abstract class HubRegistrationInfoProvider : IRegistrationInfoProvider
    {
        public abstract Task<(bool status, RegistrationInfo registrationInfo)> TryGetRegistrationInfo(int timeoutMs = 3000);

        /// <summary>
        /// Use this overload when no pipe name is known. Windows gets a fixed processor name. macOS
        /// and Linux get the constant names declared just above.
        /// </summary>
        public static IRegistrationInfoProvider Create(int registrationSyncHubRetry = 1)
        {
            const string SysTrayMacFileName = "N/A";
            const string SysTrayLinuxFileName = "N/A";

            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                return new WinHubRegistrationInfoProvider("TaskSchedulerIpcProcessor", registrationSyncHubRetry);
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                return new MacHubRegistrationInfoProvider(SysTrayMacFileName, registrationSyncHubRetry);
            }
            else
            {
                return new LinuxHubRegistrationInfoProvider(SysTrayLinuxFileName, registrationSyncHubRetry);
            }
        }

        /// <summary>
        /// Works the same way as the parameterless overload, except that the same pipeName goes to
        /// whichever platform class is chosen.
        /// </summary>
        public static IRegistrationInfoProvider Create(string pipeName, int registrationSyncHubRetry = 1)
        {
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                return new WinHubRegistrationInfoProvider(pipeName, registrationSyncHubRetry);
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                return new MacHubRegistrationInfoProvider(pipeName, registrationSyncHubRetry);
            }
            else
            {
                return new LinuxHubRegistrationInfoProvider(pipeName, registrationSyncHubRetry);
            }
        }
    }

    /// <summary>
    /// The constructor ignores both arguments. TryGetRegistrationInfo always returns status false
    /// with a null record, whatever the timeout.
    /// </summary>
    public class LinuxHubRegistrationInfoProvider : HubRegistrationInfoProvider
    {
        public LinuxHubRegistrationInfoProvider(string pipeName, int registrationSyncHubRetry = 1)
        {
          
        }

        public override Task<(bool status, RegistrationInfo registrationInfo)> TryGetRegistrationInfo(int timeoutMs = 3000)
        {
            return Task.FromResult<(bool status, RegistrationInfo registrationInfo)>((false, null));
        }
    }

    /// <summary>
    /// Behaves like the Linux provider: the arguments are ignored, and every call completes at once
    /// with false and null.
    /// </summary>
    public class MacHubRegistrationInfoProvider : HubRegistrationInfoProvider
    {
        public MacHubRegistrationInfoProvider(string pipeName, int registrationSyncHubRetry = 1)
        {
            
        }


        public override Task<(bool status, RegistrationInfo registrationInfo)> TryGetRegistrationInfo(int timeoutMs = 3000)
        {
            return Task.FromResult<(bool status, RegistrationInfo registrationInfo)>((false, null));
        }
    }
}
