using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VeltaLio.Application.Communication.Models;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    /// <summary>
    /// Provides support for getting the registration information using the assist app.
    /// </summary>
    public abstract class HubRegistrationInfoProvider : IRegistrationInfoProvider
    {
        /// <inheritdoc />
        public abstract Task<(bool Success, RegistrationInfo Info)> TryGetRegistrationInfo(int timeoutMs = 3000);

        /// <summary>
        /// Called to create an instance of the <see cref="IRegistrationInfoProvider" />.
        /// </summary>
        /// <param name="registrationSyncHubRetry">The hub retry count.</param>
        /// <returns>An instance of the <see cref="IRegistrationInfoProvider" />.</returns>
        public static IRegistrationInfoProvider Create(int registrationSyncHubRetry = 1)
        {
            // The parameterless overload fixes the pipe name per platform: Windows uses a named
            // task scheduler channel and the other platforms get a placeholder.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new WinHubRegistrationInfoProvider("TaskSchedulerIpcProcessor", registrationSyncHubRetry);
            }

            // Any platform that is neither Windows nor macOS falls through to the Linux provider.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return new MacHubRegistrationInfoProvider("N/A", registrationSyncHubRetry);
            }

            return new LinuxHubRegistrationInfoProvider("N/A", registrationSyncHubRetry);
        }

        /// <summary>
        /// Called to create an instance of the <see cref="IRegistrationInfoProvider" />.
        /// </summary>
        /// <param name="pipeName">The pipe name to use.</param>
        /// <param name="registrationSyncHubRetry">The hub retry count.</param>
        /// <returns>An instance of the <see cref="IRegistrationInfoProvider" />.</returns>
        [SuppressMessage("Design", "SA1202:Elements should be ordered by access", Justification = "Reviewed.")]
        public static IRegistrationInfoProvider Create(string pipeName, int registrationSyncHubRetry = 1)
        {
            // This overload sends the caller's pipe name to whichever platform provider is chosen,
            // instead of the fixed defaults.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new WinHubRegistrationInfoProvider(pipeName, registrationSyncHubRetry);
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return new MacHubRegistrationInfoProvider(pipeName, registrationSyncHubRetry);
            }

            return new LinuxHubRegistrationInfoProvider(pipeName, registrationSyncHubRetry);
        }
    }

    /// <summary>
    /// Provides support for getting the registration information using the assist app.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("Sonar rule", "cs:S101", Justification = "Ignore for now.")]
    public class LinuxHubRegistrationInfoProvider : HubRegistrationInfoProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LinuxHubRegistrationInfoProvider" /> class.
        /// </summary>
        /// <param name="pipeName">The pipe name to use.</param>
        /// <param name="registrationSyncHubRetry">The hub retry count.</param>
        public LinuxHubRegistrationInfoProvider(string pipeName, int registrationSyncHubRetry = 1)
        {
        }

        /// <inheritdoc />
        public override Task<(bool Success, RegistrationInfo Info)> TryGetRegistrationInfo(int timeoutMs = 3000)
        {
            // The pipe name, retry count and timeout are ignored here; this provider always
            // reports failure without any registration, so callers have to handle false on Linux.
            return Task.FromResult<(bool Success, RegistrationInfo Info)>((false, null));
        }
    }

    /// <summary>
    /// Provides support for getting the registration information using the assist app.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("Sonar rule", "cs:S101", Justification = "Ignore for now.")]
    public class MacHubRegistrationInfoProvider : HubRegistrationInfoProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MacHubRegistrationInfoProvider" /> class.
        /// </summary>
        /// <param name="pipeName">The pipe name to use.</param>
        /// <param name="registrationSyncHubRetry">The hub retry count.</param>
        public MacHubRegistrationInfoProvider(string pipeName, int registrationSyncHubRetry = 1)
        {
        }

        /// <inheritdoc />
        public override Task<(bool Success, RegistrationInfo Info)> TryGetRegistrationInfo(int timeoutMs = 3000)
        {
            // The macOS provider behaves the same way: it always returns false and a null
            // registration, whatever the arguments.
            return Task.FromResult<(bool Success, RegistrationInfo Info)>((false, null));
        }
    }
}
