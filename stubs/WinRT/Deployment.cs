// Stand-in for Windows itself: Windows.Management.Deployment, with only the members the programs call.
// The Windows Runtime's IAsyncOperation results are Tasks here, done when they are returned: Windows does the work
// in its own deployment service, so no thread of the caller's is left running (a pool thread that is still busy or
// parking when Main returns can hold Mono's shutdown until it times out). State: see PackageStore.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    [Flags]
    public enum DeploymentOptions : uint
    {
        None = 0,
        ForceApplicationShutdown = 0x1,
        InstallAllResources = 0x20,
    }

    public enum RemovalOptions : uint
    {
        None = 0,
        RemoveForAllUsers = 0x80000,
    }

    public sealed class DeploymentResult
    {
        internal DeploymentResult(bool isRegistered, string errorText)
        {
            IsRegistered = isRegistered;
            ErrorText = errorText;
        }

        /// <summary>Whether the package is registered for the caller once the request is done.</summary>
        public bool IsRegistered { get; }

        public string ErrorText { get; }
    }

    public sealed class PackageManager
    {
        /// <summary>An empty SID means the current user.</summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            var sid = string.IsNullOrEmpty(userSecurityId) ? PackageStore.CurrentUserSid : userSecurityId;
            return PackageStore.Load().Where(p => p.IsRegisteredFor(sid)).Select(p => new Package(p)).ToList();
        }

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName) =>
            FindPackagesForUser(userSecurityId).Where(p => p.Id.FamilyName == packageFamilyName).ToList();

        /// <summary>The packages of the family installed for any user.</summary>
        public IEnumerable<Package> FindPackages(string packageFamilyName) =>
            PackageStore.Load().Where(p => p.FamilyName == packageFamilyName).Select(p => new Package(p)).ToList();

        public Task<DeploymentResult> AddPackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions) =>
            Task.FromResult(PackageStore.Deploy(packageUri, false));

        public Task<DeploymentResult> UpdatePackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions) =>
            Task.FromResult(PackageStore.Deploy(packageUri, true));

        public Task<DeploymentResult> RemovePackageAsync(string packageFullName, RemovalOptions removalOptions) =>
            Task.FromResult(PackageStore.Remove(packageFullName, removalOptions));

        public Task<DeploymentResult> ProvisionPackageForAllUsersAsync(string packageFamilyName) =>
            Task.FromResult(PackageStore.SetProvisioned(packageFamilyName, true));

        public Task<DeploymentResult> DeprovisionPackageForAllUsersAsync(string packageFamilyName) =>
            Task.FromResult(PackageStore.SetProvisioned(packageFamilyName, false));
    }
}
