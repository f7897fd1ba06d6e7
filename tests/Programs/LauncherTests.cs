using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;
using VeltaLio.Windows.Utils.Helper;
using VeltaLio.Windows.Utils.Manager;
using Xunit;

namespace VeltaLio.Tests.Programs
{
    [Collection("Programs")]
    public class LauncherTests
    {
        private const string Launcher = "VeltaLio.MSIX.Launcher";
        private const int Success = 33793, InvalidArguments = 33800, IntegrityCheckFailed = 34049, CouldNotBeInstalled = 34054;
        private const int CouldNotBeProvisioned = 34056, CouldNotBeDeprovisioned = 34057;

        /// <summary>
        /// A folder holding an .appxbundle of the notification service (019's output folder and its manifest) at the version.
        /// </summary>
        internal static string Bundle(string version)
        {
            var config = Path.GetFileName(Path.GetDirectoryName(Programs.TestDir));
            var service = Path.GetFullPath(Path.Combine(Programs.TestDir, "..", "..", "..", "..", "019_VeltaLioWindowsNotificationServi", "bin", config, "net48"));
            var folder = Path.Combine(Programs.TempRoot, "bundle-" + Path.GetRandomFileName());
            var appx = Path.Combine(folder, $"VeltaLio.MSIX_{version}_x64.appx");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            using (var package = ZipFile.Open(appx, ZipArchiveMode.Create))
            {
                foreach (var file in Directory.GetFiles(service).Where(f => Path.GetFileName(f) != "AppxManifest.xml"))
                {
                    package.CreateEntryFromFile(file, Path.GetFileName(file));
                }
                var manifest = XDocument.Load(Path.Combine(service, "AppxManifest.xml"));
                manifest.Descendants().First(e => e.Name.LocalName == "Identity").SetAttributeValue("Version", version);
                using (var stream = package.CreateEntry("AppxManifest.xml").Open())
                {
                    manifest.Save(stream);
                }
            }
            using (var bundle = ZipFile.Open(Path.Combine(folder, "sub", $"VeltaLio.MSIX_{version}_x64.appxbundle"), ZipArchiveMode.Create))
            {
                bundle.CreateEntryFromFile(appx, Path.GetFileName(appx));
            }
            File.Delete(appx);
            return folder;
        }

        private static int Main(params string[] args) => (int)Programs.Main(Launcher, args);

        private static string InstalledVersion()
        {
            var v = new ModernAppManager().EnumerateAllPackages().Single().Id.Version;
            return $"{v.Major}.{v.Minor}.{v.Build}.{v.Revision}";
        }

        [Fact]
        public void NoArgumentOrAnUnknownActionIsInvalid()
        {
            Assert.Equal(InvalidArguments, Main());
            Assert.Equal(InvalidArguments, Main("Install"));
        }

        [Fact]
        public void InstallThenUpgradeOnlyToANewerBundle()
        {
            Programs.NewPackageStore();
            Assert.Equal(Success, Main("install", Bundle("1.0.0.0")));
            Assert.Equal("1.0.0.0", InstalledVersion());

            Assert.Equal(Success, Main("install", Bundle("1.2.0.0")));
            Assert.Equal("1.2.0.0", InstalledVersion());

            Assert.Equal(Success, Main("install", Bundle("1.1.0.0")));
            Assert.Equal("1.2.0.0", InstalledVersion());
        }

        [Fact]
        public void UninstallRemovesThePackageAndRepeats()
        {
            Programs.NewPackageStore();
            Main("install", Bundle("1.0.0.0"));

            Assert.Equal(Success, Main("uninstall", "true"));
            Assert.Empty(new ModernAppManager().EnumerateAllPackages());
            Assert.Equal(Success, Main("uninstall", "true"));
        }

        [Fact]
        public void ProvisionAndDeprovisionNeedThePackage()
        {
            Programs.NewPackageStore();
            Assert.Equal(CouldNotBeProvisioned, Main("provision"));

            Main("install", Bundle("1.0.0.0"));
            Assert.Equal(Success, Main("provision"));
            Assert.Equal(Success, Main("deprovision"));
            Assert.Equal(CouldNotBeDeprovisioned, Main("deprovision"));
        }

        [Fact]
        public void PnhActivatesTheServiceWhichSavesTheHandle()
        {
            Programs.NewPackageStore();
            Main("install", Bundle("1.0.0.0"));
            var sid = WindowsIdentity.GetCurrent().GetLoggedOnUserSid().Value;
            var handleFile = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}/Assist-NS/{sid}.json";
            File.Delete(handleFile);

            // The service's own exit code (0x8401) comes back, cut to 8 bits by this host.
            Assert.Equal(0x8401 & 0xFF, Programs.Run(Launcher + ".exe", "pnh"));
            Assert.Contains("\"PushNotificationHandle\":\"https://", File.ReadAllText(handleFile));
            File.Delete(handleFile);
        }

        [Fact]
        public void PnhRefusesAChangedPackageAndNeedsTheResourcesToInstall()
        {
            Programs.NewPackageStore();
            Assert.Equal(CouldNotBeInstalled, Main("pnh"));

            Main("install", Bundle("1.0.0.0"));
            var installed = new ModernAppManager().EnumerateAllPackages().Single().InstalledPath;
            File.AppendAllText(Path.Combine(installed, "AppxManifest.xml"), " ");
            Assert.Equal(IntegrityCheckFailed, Main("pnh"));
        }
    }
}
