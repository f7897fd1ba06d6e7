// Stand-in for Windows itself: the package repository behind Windows.Management.Deployment and
// Windows.ApplicationModel.Package. The state lives in one folder, $WINRT_PACKAGE_STORE (default
// /var/lib/windowsapps), so installs, look-ups, removals and provisioning hold across runs:
//   packages.tsv         one line per package: FullName, Name, PublisherId, Version, Architecture,
//                        InstalledPath, Applications (Id=Executable,...), Provisioned (0/1), Users (SIDs,...)
//   <FullName>/          the package's files, unpacked from the bundle's .appx
//   <FullName>.sha256    the hash of each file, written at install, read by VerifyContentIntegrityAsync
// The C stand-ins of kernel32 (package information) and ole32 (application activation) read the same list.
// A bundle is a zip holding an .appx, itself a zip with AppxManifest.xml at its root. The publisher id is worked
// out from the Identity element's Publisher as Windows does. A provisioned package counts as registered for every user.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;

namespace Windows.Management.Deployment
{
    internal sealed class PackageRecord
    {
        public string FullName, Name, PublisherId, Architecture, InstalledPath;
        public Version Version;
        public List<KeyValuePair<string, string>> Applications = new List<KeyValuePair<string, string>>();
        public bool Provisioned;
        public HashSet<string> Users = new HashSet<string>();

        public string FamilyName => Name + "_" + PublisherId;

        public bool IsRegisteredFor(string sid) => Provisioned || Users.Contains(sid);
    }

    internal static class PackageStore
    {
        private static readonly object Sync = new object();

        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("WINRT_PACKAGE_STORE");
                return string.IsNullOrEmpty(root) ? "/var/lib/windowsapps" : root;
            }
        }

        private static string ListPath => Path.Combine(Root, "packages.tsv");

        /// <summary>
        /// The caller's SID. Under Mono a WindowsIdentity's token is the user's uid; the advapi32
        /// stand-in gives tokens the same SID.
        /// </summary>
        public static string CurrentUserSid => $"S-1-5-21-0-0-0-{1000 + (long)WindowsIdentity.GetCurrent().Token}";

        public static List<PackageRecord> Load()
        {
            lock (Sync)
            {
                if (!File.Exists(ListPath))
                {
                    return new List<PackageRecord>();
                }

                return File.ReadAllLines(ListPath).Where(l => l.Length > 0).Select(l =>
                {
                    var f = l.Split('\t');
                    var r = new PackageRecord
                    {
                        FullName = f[0], Name = f[1], PublisherId = f[2], Version = Version.Parse(f[3]),
                        Architecture = f[4], InstalledPath = f[5], Provisioned = f[7] == "1",
                    };
                    foreach (var app in f[6].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var pair = app.Split('=');
                        r.Applications.Add(new KeyValuePair<string, string>(pair[0], pair[1]));
                    }
                    r.Users.UnionWith(f[8].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    return r;
                }).ToList();
            }
        }

        private static void Save(List<PackageRecord> packages)
        {
            Directory.CreateDirectory(Root);
            var temp = ListPath + ".tmp";
            File.WriteAllLines(temp, packages.Select(p => string.Join("\t", p.FullName, p.Name, p.PublisherId, p.Version,
                p.Architecture, p.InstalledPath, string.Join(",", p.Applications.Select(a => a.Key + "=" + a.Value)),
                p.Provisioned ? "1" : "0", string.Join(",", p.Users))));
            if (File.Exists(ListPath))
            {
                File.Delete(ListPath);
            }
            File.Move(temp, ListPath);
        }

        public static DeploymentResult Deploy(Uri packageUri, bool update)
        {
            lock (Sync)
            {
                var staging = Path.Combine(Root, "staging-" + Guid.NewGuid().ToString("N"));
                try
                {
                    var content = Path.Combine(staging, "content");
                    using (var bundle = ZipFile.OpenRead(packageUri.LocalPath))
                    {
                        var appx = bundle.Entries.FirstOrDefault(e => e.Name.EndsWith(".appx", StringComparison.OrdinalIgnoreCase));
                        if (appx == null)
                        {
                            return new DeploymentResult(false, "The bundle holds no .appx package.");
                        }
                        Directory.CreateDirectory(staging);
                        var appxPath = Path.Combine(staging, appx.Name);
                        appx.ExtractToFile(appxPath);
                        ZipFile.ExtractToDirectory(appxPath, content);
                    }

                    var record = ReadManifest(Path.Combine(content, "AppxManifest.xml"));
                    var packages = Load();
                    var installed = packages.FirstOrDefault(p => p.FamilyName == record.FamilyName);
                    if (installed == null && update)
                    {
                        return new DeploymentResult(false, $"{record.FamilyName} is not installed, so it cannot be updated.");
                    }
                    if (installed != null && installed.Version > record.Version)
                    {
                        return new DeploymentResult(false, $"A higher version of {record.FamilyName} is installed ({installed.Version}).");
                    }
                    if (installed != null && installed.FullName == record.FullName)
                    {
                        installed.Users.Add(CurrentUserSid);
                        Save(packages);
                        return new DeploymentResult(true, string.Empty);
                    }

                    record.InstalledPath = Path.Combine(Root, record.FullName);
                    Directory.Move(content, record.InstalledPath);
                    File.WriteAllLines(record.InstalledPath + ".sha256", Directory.GetFiles(record.InstalledPath, "*", SearchOption.AllDirectories)
                        .Select(file => Hash(file) + "  " + file.Substring(record.InstalledPath.Length + 1)));
                    if (installed != null)
                    {
                        record.Users.UnionWith(installed.Users);
                        record.Provisioned = installed.Provisioned;
                        packages.Remove(installed);
                        DeleteFiles(installed);
                    }
                    record.Users.Add(CurrentUserSid);
                    packages.Add(record);
                    Save(packages);
                    return new DeploymentResult(true, string.Empty);
                }
                catch (Exception ex)
                {
                    return new DeploymentResult(false, ex.Message);
                }
                finally
                {
                    if (Directory.Exists(staging))
                    {
                        Directory.Delete(staging, true);
                    }
                }
            }
        }

        public static DeploymentResult Remove(string packageFullName, RemovalOptions removalOptions)
        {
            lock (Sync)
            {
                var packages = Load();
                var record = packages.FirstOrDefault(p => p.FullName == packageFullName);
                if (record == null)
                {
                    return new DeploymentResult(false, $"{packageFullName} is not installed.");
                }

                var sid = CurrentUserSid;
                record.Users.Remove(sid);
                if (removalOptions == RemovalOptions.RemoveForAllUsers)
                {
                    record.Users.Clear();
                    record.Provisioned = false;
                }
                if (record.Users.Count == 0 && !record.Provisioned)
                {
                    packages.Remove(record);
                    DeleteFiles(record);
                }
                Save(packages);
                return new DeploymentResult(record.IsRegisteredFor(sid) && packages.Contains(record), string.Empty);
            }
        }

        public static DeploymentResult SetProvisioned(string packageFamilyName, bool provisioned)
        {
            lock (Sync)
            {
                var packages = Load();
                var record = packages.FirstOrDefault(p => p.FamilyName == packageFamilyName && (provisioned || p.Provisioned));
                if (record == null)
                {
                    return new DeploymentResult(false, provisioned ? $"{packageFamilyName} is not installed." : $"{packageFamilyName} is not provisioned.");
                }

                record.Provisioned = provisioned;
                if (record.Users.Count == 0 && !record.Provisioned)
                {
                    packages.Remove(record);
                    DeleteFiles(record);
                }
                Save(packages);
                return new DeploymentResult(packages.Contains(record), string.Empty);
            }
        }

        public static bool VerifyContent(string packageFullName, string installedPath)
        {
            var hashes = installedPath + ".sha256";
            if (!File.Exists(hashes))
            {
                return false;
            }

            return File.ReadAllLines(hashes).All(line =>
            {
                var file = Path.Combine(installedPath, line.Substring(line.IndexOf("  ", StringComparison.Ordinal) + 2));
                return File.Exists(file) && Hash(file) == line.Substring(0, line.IndexOf(' '));
            });
        }

        private static PackageRecord ReadManifest(string manifestPath)
        {
            var manifest = XDocument.Load(manifestPath);
            var identity = manifest.Descendants().First(e => e.Name.LocalName == "Identity");
            var record = new PackageRecord
            {
                Name = (string)identity.Attribute("Name"),
                PublisherId = PublisherIdOf((string)identity.Attribute("Publisher")),
                Version = Version.Parse((string)identity.Attribute("Version")),
                Architecture = (string)identity.Attribute("ProcessorArchitecture") ?? "neutral",
            };
            record.FullName = $"{record.Name}_{record.Version}_{record.Architecture}__{record.PublisherId}";
            foreach (var app in manifest.Descendants().Where(e => e.Name.LocalName == "Application"))
            {
                record.Applications.Add(new KeyValuePair<string, string>((string)app.Attribute("Id"), (string)app.Attribute("Executable")));
            }
            return record;
        }

        /// <summary>
        /// The SHA-256 of the publisher in UTF-16LE; its first 8 bytes, with one zero bit after them, as 13 characters
        /// of Crockford's base32 in lower case.
        /// </summary>
        private static string PublisherIdOf(string publisher)
        {
            const string Alphabet = "0123456789abcdefghjkmnpqrstvwxyz";
            byte[] hash;
            using (var sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.Unicode.GetBytes(publisher));
            }
            var bits = 0UL;
            for (var i = 0; i < 8; i++)
            {
                bits = bits << 8 | hash[i];
            }
            var id = new char[13];
            for (var i = 0; i < 13; i++)
            {
                id[i] = Alphabet[(int)((i < 12 ? bits >> (59 - 5 * i) : bits << 1) & 31)];
            }
            return new string(id);
        }

        private static void DeleteFiles(PackageRecord record)
        {
            if (Directory.Exists(record.InstalledPath))
            {
                Directory.Delete(record.InstalledPath, true);
            }
            File.Delete(record.InstalledPath + ".sha256");
        }

        private static string Hash(string file)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(file))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
