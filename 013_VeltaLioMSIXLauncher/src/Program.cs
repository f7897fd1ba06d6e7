/*
 * Command-line launcher that installs, upgrades, removes, provisions or deprovisions one fixed app
 * package, and for the "pnh" action activates that package for the logged-on user and waits for
 * it. Main dispatches on the first argument to one handler per action. Each handler turns its
 * outcome into one of the integer codes declared below, and Main returns that code. Each handler
 * creates its own ModernAppManager, so nothing is shared between calls except the static
 * constants. The "pnh" path calls the install routine when the package is missing, then looks the
 * package up again, checks its integrity and activates it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Windows.ApplicationModel;

using VeltaLio.Windows.Utils.Manager;
using VeltaLio.Windows.Utils.Helper;

namespace VeltaLio.MSIX.Launcher
{
    public class Program
    {
        private readonly static string _modernBaseFileName = "VeltaLio.MSIX_";
        private readonly static string _pfn = "LanvaRenLLC.VeltaLioAssist_r968wafrdpz4a";
        private readonly static string _installRootDirName = "Renvivan";

        /// <summary>
        /// The below are the return codes for the app, apart from success.
        /// </summary>
        private readonly static int _success = 33793;
        /// <summary>
        /// Main returns one of these codes, except on the "pnh" path, which can also pass through
        /// the activated app's own exit code.
        /// </summary>
        private readonly static int _invalidArguments = 33800;
        private readonly static int _folderNotFoundError = 33794;
        private readonly static int _loggedOnUserNotFound = 33798;
        private readonly static int _integrityCheckFailed = 34049;
        private readonly static int _invalidPFN = 34050;
        private readonly static int _packageCouldNotBeActivated = 34051;
        private readonly static int _unknowException = 34052;
        private readonly static int _appDidNotExitInTime = 34053;
        private readonly static int _appCouldNotBeInstalled = 34054;
        private readonly static int _appCouldNotBeUpgraded = 34054;
        private readonly static int _appCouldNotBeUninstalled = 34055;
        private readonly static int _appCouldNotBeProvisioned = 34056;
        private readonly static int _appCouldNotBeDeprovisioned = 34057;

        /// <summary>
        /// With no arguments, or an unrecognized first argument, control falls through to
        /// _invalidArguments. Install and uninstall read args[1], so calling them with a single
        /// argument throws IndexOutOfRangeException, and the catch turns that into
        /// _unknowException.
        /// </summary>
        private static async Task<int> Main(string[] args)
        {
            try
            {
                if (args.Length > 0)
                {
                    switch (args[0])
                    {
                        case ModernAppActions.AcquirePushNotificationHandle:
                            // The action word itself, "pnh", is what the app receives as its
                            // activation argument.
                            return await AcquirePnhAsync(args[0]);
                        case ModernAppActions.Install:
                            return await InstallModernAppAsync(args[1]);
                        case ModernAppActions.Uninstall:
                            return await UninstallModernAppAsync(args[1]);
                        case ModernAppActions.Provision:
                            return await ProvisionModernAppAsync();
                        case ModernAppActions.Deprovision:
                            return await DeprovisionModernAppAsync();
                    }
                }
            }
            catch
            {
                return _unknowException;
            }

            return _invalidArguments;
        }

        /// <summary>
        /// Finds the package for the logged-on user and installs it from the local resources if it
        /// is absent. It then re-checks, verifies and activates the package, and waits for it to
        /// exit. Each failure step has its own return code, and any exception returns
        /// _unknowException.
        /// </summary>
        private static async Task<int> AcquirePnhAsync(string args)
        {
            var ModernAppManager = new ModernAppManager();

            //Find the right user
            try
            {
                using var userIdentity = WindowsIdentity.GetCurrent();

                // The lookup uses the logged-on user's SID rather than the identity of this
                // process, and null means no such user was found.
                var userSid = userIdentity.GetLoggedOnUserSid();
                if (userSid == null)
                {
                    return _loggedOnUserNotFound;
                }

                var package = ModernAppManager.FindPackageByPFN(_pfn, userSid.Value);
                if (package == null)
                {
                    //install it
                    var appPackageRootDir = $"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)}{Path.DirectorySeparatorChar}{_installRootDirName}{Path.DirectorySeparatorChar}Workspace ONE Assist";

                    // InstallModernAppAsync searches this Resources folder and all its subfolders
                    // for the bundle.
                    var resourceRootDir = $"{appPackageRootDir}{Path.DirectorySeparatorChar}Resources";
                    
                    // Any install outcome other than _success is collapsed into
                    // _appCouldNotBeInstalled, so a missing folder or an exception is not reported
                    // separately here.
                    var installResult = await InstallModernAppAsync(resourceRootDir);
                    if (installResult != _success)
                    {
                        return _appCouldNotBeInstalled;
                    }
                }

                //finally find the app
                package = ModernAppManager.FindPackageByPFN(_pfn, userSid.Value);   
                // The second lookup runs whether or not an install happened, and if it still finds
                // nothing the result is _invalidPFN.
                if (package == null)
                {
                    return _invalidPFN;
                }

                // integrity check.
                if (!await package.VerifyContentIntegrityAsync())
                {
                    return _integrityCheckFailed;
                }

                //launch it
                using var winProc = ModernAppManager.ActivateModernApp(package, args);

                if (winProc == null)
                {
                    return _packageCouldNotBeActivated;
                }

                // Waits up to 65000 ms (65 seconds). On timeout the process is not stopped; only
                // its handle is disposed.
                var exited = winProc.WaitForExit(65000);

                if (!exited)
                {
                    return _appDidNotExitInTime;
                }

                // The app's exit code is returned unchanged, so callers may see values outside the
                // codes declared above.
                return winProc.ExitCode;
            }
            catch
            {
                return _unknowException;
            }
        }

        /// <summary>
        /// Provisioning and deprovisioning apply to all users, and the manager's bool result maps
        /// to _success or the matching failure code. Neither method catches exceptions itself;
        /// Main's catch handles them.
        /// </summary>
        private static async Task<int> ProvisionModernAppAsync()
        {
            var modernAppManager = new ModernAppManager();
            var result = await modernAppManager.ProvisionPackageForAllUsersAsync(_pfn);
            return result ? _success : _appCouldNotBeProvisioned;
        }

        private static async Task<int> DeprovisionModernAppAsync()
        {
            var modernAppManager = new ModernAppManager();
            var result = await modernAppManager.DeprovisionPackageForAllUsersAsync(_pfn);
            return result ? _success : _appCouldNotBeDeprovisioned;
        }

        /// <summary>
        /// Returns _folderNotFoundError when the directory or a bundle inside it is missing. It
        /// upgrades only when the bundle version is newer than the installed one and installs when
        /// nothing is installed. Otherwise it reports success without changing anything.
        /// </summary>
        private static async Task<int> InstallModernAppAsync(string baseDir)
        {

            if (string.IsNullOrWhiteSpace(baseDir) || !Directory.Exists(baseDir))
            {
                return _folderNotFoundError;
            }

            try
            {
                // If several bundles exist, only the first one that GetFiles returns is used, and
                // that order is not guaranteed.
                var appxBundleFile = GetFileInfo(baseDir, "*.appxbundle")?.FirstOrDefault();
                if (appxBundleFile == null)
                {
                    return _folderNotFoundError;
                }

                var packageLocation = appxBundleFile.FullName;
                var modernAppManager = new ModernAppManager();
                if (modernAppManager.IsPackageInstalled(_pfn, out var currentVersion, string.Empty))
                {
                    // check if upgrade is needed
                    if (GetVersionFromAppXBundle(packageLocation).CompareTo(currentVersion) > 0)
                    {
                        return await modernAppManager.UpgradePackageAsync(new Uri($@"file://{packageLocation}"), null) ? _success : _appCouldNotBeUpgraded;
                    }
                    //already latest installed, return success
                    return _success;
                }
                else
                {
                    //install
                    return await modernAppManager.InstallPackageAsync(new Uri($@"file://{packageLocation}"), null) ? _success : _appCouldNotBeInstalled;
                }
            }
            catch
            {
                return _unknowException;
            }
        }

        private static async Task<int> UninstallModernAppAsync(string args)
        {
            try
            {
                // If parsing fails, uninstallDependencies stays false, so only "true" in any
                // letter case also removes dependencies.
                _ = bool.TryParse(args, out var uninstallDependencies);

                var modernAppManager = new ModernAppManager();
                return await modernAppManager.RemovePackageAsync(_pfn, uninstallDependencies) ? _success : _appCouldNotBeUninstalled;
            }
            catch
            {
                return _unknowException;
            }
        }

        /// <summary>
        /// Returns an empty array for a blank or missing directory. Otherwise it matches the
        /// pattern in the directory and every subdirectory.
        /// </summary>
        private static FileInfo[] GetFileInfo(string dirPath, string filePattern)
        {
            // check argument
            if (string.IsNullOrWhiteSpace(dirPath) || !Directory.Exists(dirPath))
            {
                return Array.Empty<FileInfo>();
            }

            var directory = new DirectoryInfo(dirPath);
            return directory.GetFiles(filePattern, SearchOption.AllDirectories);
        }

        private static Version GetVersionFromAppXBundle(string appxBundle)
        {
            var appxBundleVersion = new Version("1.0.0.0");

            // check argument
            if (string.IsNullOrWhiteSpace(appxBundle) || !File.Exists(appxBundle))
            {
                return appxBundleVersion;
            }

            try
            {
                // crack the zip file open and parse the version from the entry that starts with the base file name
                using (ZipArchive archive = ZipFile.OpenRead(appxBundle))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.StartsWith(_modernBaseFileName))
                        {
                            string versionStr = entry.Name.Replace(_modernBaseFileName, string.Empty);
                            return new Version(versionStr.Substring(0, versionStr.IndexOf("_", StringComparison.InvariantCulture)));
                        }
                    }

                    return appxBundleVersion;
                }
            }
            catch
            {
                // A corrupt archive or an unparsable version string lands here and yields 1.0.0.0.
                return appxBundleVersion;
            }
        }
    }
}
