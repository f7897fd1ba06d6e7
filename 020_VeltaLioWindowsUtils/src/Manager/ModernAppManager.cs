/*
 * Wraps the WinRT PackageManager to find, install, upgrade, provision, deprovision and remove
 * packaged apps, and launches one through native package-info calls plus COM activation. Each
 * instance creates one PackageManager that all its methods share. The lookup helpers enumerate one
 * user's packages, where an empty SID means the current user, and return the first match or null.
 * ActivateModernApp goes from package to application ID to process: it opens the package info,
 * reads its application IDs, activates, and wraps the returned process ID. Failures there are
 * logged and become null. ModernAppStatus only holds integer status codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using VeltaLio.Windows.Utils.Helper;
using VeltaLio.Windows.Utils.Interop;
using VeltaLio.Diagnostics;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace VeltaLio.Windows.Utils.Manager
{
    public class ModernAppManager
    {
        /// <summary>
        /// Created with the object and reused by every lookup and deployment call below.
        /// </summary>
        private readonly PackageManager _packageMgr = new PackageManager();

        public IEnumerable<Package> EnumerateAllPackages(string userSID = "") => _packageMgr.FindPackagesForUser(userSID);
        
        /// <summary>
        /// Several packages from one publisher share a publisher ID, so the one returned depends on
        /// enumeration order.
        /// </summary>
        public Package FindPackageByPublisherId(string publisherId, string userSID = "") => _packageMgr.FindPackagesForUser(userSID)?.FirstOrDefault(pkg => pkg.Id.PublisherId == publisherId);
        
        /// <summary>
        /// Compares with ==, so the family name must match exactly, including case.
        /// </summary>
        public Package FindPackageByPFN(string pfn, string userSID = "") => _packageMgr.FindPackagesForUser(userSID)?.FirstOrDefault(pkg => pkg.Id.FamilyName == pfn);
        
        /// <summary>
        /// Exact string match, so a path differing only in case or a trailing separator is not
        /// found.
        /// </summary>
        public Package FindPackageByInstallPath(string installPath, string userSID = "") => _packageMgr.FindPackagesForUser(userSID)?.FirstOrDefault(pkg => pkg.InstalledPath == installPath);
        
        /// <summary>
        /// Returns null instead of throwing on any failure, including a null package.
        /// </summary>
        public WinProcess ActivateModernApp(Package package, string args = "")
        {
            IntPtr packageInfo = IntPtr.Zero;

            try
            {
                // Thrown inside the try, so it is caught below and ends as a logged null return.
                if (package == null) throw new ArgumentNullException((nameof(package)));

                // The opened handle is released in the finally block; a non-zero result is a Win32
                // error code.
                var result = Kernel32.OpenPackageInfoByFullName(package.Id.FullName, 0, out packageInfo);
                if (result != 0)
                {
                    Logger.LogError(nameof(ModernAppManager), "ActivateModernApp", $"OpenPackageInfo failed");
                    throw new Win32Exception(result);
                }

                Logger.LogInformation(nameof(ModernAppManager), "ActivateModernApp", $"OpenPackageInfoByFullName successful");

                int bufferLength = 0;
                int count;

                // First call to get the size of the array, needed for the second call.
                result = Kernel32.GetPackageApplicationIds(packageInfo, ref bufferLength, null, out count);

                // Second call with the actual buffer.
                var buffer = new byte[bufferLength];
                // The first call's result is not checked because it only serves to fill
                // bufferLength; this second call is checked.
                result = Kernel32.GetPackageApplicationIds(packageInfo, ref bufferLength, buffer, out count);
                if (result != 0)
                {
                    Logger.LogError(nameof(ModernAppManager), "ActivateModernApp", $"GetPackageApplicationIds failed");
                    throw new Win32Exception(result);
                }

                Logger.LogInformation(nameof(ModernAppManager), "ActivateModernApp", $"GetPackageApplicationIds successful");

                // The buffer holds count pointers followed by the UTF-16 ID strings, so decoding
                // starts just past the pointers. With a 64-bit process and count 1, decoding
                // starts at byte 8 and covers bufferLength minus 8 bytes.
                var aumid = Encoding.Unicode.GetString(buffer, IntPtr.Size * count, bufferLength - IntPtr.Size * count);

                Logger.LogInformation(nameof(ModernAppManager), "ActivateModernApp", $"Package FamilyName: {package.Id.FamilyName}");

                // Here it is finally, the final step: launch the process
                var activateManager = (IApplicationActivationManager)new ApplicationActivationManager();
                // NoErrorUI stops the system from showing error dialogs. A negative HRESULT means
                // failure, and pid receives the started process ID.
                result = activateManager.ActivateApplication(aumid, args, ActivateOptions.NoErrorUI, out uint pid);
                if (result < 0)
                {
                    Logger.LogError(nameof(ModernAppManager), "ActivateModernApp", $"ActivateApplication failed");
                    // Throws an exception for the HRESULT, which the catch below turns into a
                    // logged null.
                    Marshal.ThrowExceptionForHR(result);
                }

                Logger.LogInformation(nameof(ModernAppManager), "ActivateModernApp", $"ActivateApplication successful; Process Id: {pid}");
                Marshal.FinalReleaseComObject(activateManager);

                return WinProcess.GetProcessById(pid);
            }
            catch (Exception ex)
            {
                // Every failure ends here, is logged at critical level, and gives the caller null.
                Logger.LogCritical(nameof(ModernAppManager), "ActivateModernApp", $"{ex.Message}");
                return null;
            }
            finally
            {
                // Zero means the open call never succeeded, so there is nothing to close.
                if (packageInfo != IntPtr.Zero)
                {
                    Kernel32.ClosePackageInfo(packageInfo);
                }
            }
        }

        /// <summary>
        /// ForceApplicationShutdown closes running instances of the app so files can be replaced.
        /// Success is judged by IsRegistered, and deployment exceptions reach the caller.
        /// </summary>
        public async Task<bool> InstallPackageAsync(Uri packageUri, IEnumerable<Uri> deps = null)
        {
            var result = await _packageMgr.AddPackageAsync(packageUri, deps, DeploymentOptions.ForceApplicationShutdown | DeploymentOptions.InstallAllResources);
            return result.IsRegistered;
        }

        /// <summary>
        /// An empty or whitespace ErrorText counts as success, for both this and deprovisioning.
        /// </summary>
        public async Task<bool> ProvisionPackageForAllUsersAsync(string packageFamilyName)
        {
            var result = await _packageMgr.ProvisionPackageForAllUsersAsync(packageFamilyName);
            return string.IsNullOrWhiteSpace(result.ErrorText);
        }

        public async Task<bool> DeprovisionPackageForAllUsersAsync(string packageFamilyName)
        {
            var result = await _packageMgr.DeprovisionPackageForAllUsersAsync(packageFamilyName);
            return string.IsNullOrWhiteSpace(result.ErrorText);
        }

        public async Task<bool> UpgradePackageAsync(Uri packageUri, IEnumerable<Uri> deps = null)
        {
            // Same options and success test as InstallPackageAsync, but updates an existing
            // registration.
            var result = await _packageMgr.UpdatePackageAsync(packageUri, deps, DeploymentOptions.ForceApplicationShutdown | DeploymentOptions.InstallAllResources);
            return result.IsRegistered;
        }

        public async Task<bool> RemovePackageAsync(string packageFamilyName, bool allUsers = false)
        {
            try
            {
                // allUsers chooses a search across all users instead of only the current user.
                var pkg = allUsers ? _packageMgr.FindPackages(packageFamilyName) : _packageMgr.FindPackagesForUser(string.Empty, packageFamilyName);
                var removalOptions = allUsers ? RemovalOptions.RemoveForAllUsers : RemovalOptions.None;
                // A family that is not found counts as already removed, so the method returns
                // true.
                if (pkg.Any() == false)
                    return true;
                // Only the first package of the family is removed; any others stay installed.
                var fullname = pkg.FirstOrDefault().Id.FullName;
                var result = await _packageMgr.RemovePackageAsync(fullname, removalOptions);
                // A removed package is no longer registered, so success is read from the error
                // text, as for provisioning.
                return string.IsNullOrWhiteSpace(result.ErrorText);
            }
            catch
            {
                // Any exception from lookup or removal is reported as false.
                return false;
            }
        }

        public bool IsPackageInstalled(string packageFamilyName, out Version installedVersion, string sid)
        {
            installedVersion = new Version("1.0.0.0");
            var pkg = FindPackageByPFN(packageFamilyName, sid);
            if (pkg == null) return false;

            var ver = pkg.Id.Version;
            // Rebuilds the four-part PackageVersion as a Version, for example 2.3.0.1.
            installedVersion = Version.Parse($"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}");
            return true;
        }
    }

    /// <summary>
    /// Codes come in two ranges: 0x8401 to 0x8408 written directly, and 0x8501 to 0x8509 computed
    /// from the base.
    /// </summary>
    public class ModernAppStatus
    {
        /// <summary>
        /// Adding 1 through 9 to the base gives 0x8501 for Failure_PackageContentIntegrity up to
        /// 0x8509 for Failure_Deprovision.
        /// </summary>
        private const int _baseCode = 0x8500;

        public const int Success = 0x8401;

        public const int Failure_FileOperation = 0x8402;

        public const int Failure_PackageContentIntegrity = _baseCode + 1;
        
        public const int Failure_FindPackageByPackageFamilyName = _baseCode + 2;

        public const int Failure_ProcessLaunch = _baseCode + 3;

        public const int Exception = _baseCode + 4;

        public const int Timeout = _baseCode + 5;
        
        public const int Failure_Install = _baseCode + 6;
        
        public const int Failure_Uninstall = _baseCode + 7;

        public const int Failure_Provision = _baseCode + 8;

        public const int Failure_Deprovision = _baseCode + 9;

        /// <summary>
        /// Continues the 0x84xx range after Failure_FileOperation, running from 0x8403 to 0x8408.
        /// </summary>
        public const int Failure_CreatePushNotificationChannel = 0x8403;
        
        public const int Failure_Internet = 0x8404;

        public const int Failure_WindowsIdentity = 0x8405;

        public const int Failure_UserSid = 0x8406;

        public const int FatalException = 0x8407;

        public const int UnknownArgument = 0x8408;

    }
}
