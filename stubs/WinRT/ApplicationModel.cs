// Stand-in for Windows itself: Windows.ApplicationModel.Package and its identity, with only the members the
// programs call. State: see PackageStore.cs.
using System.Threading.Tasks;
using Windows.Management.Deployment;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        internal PackageId(PackageRecord record)
        {
            Name = record.Name;
            PublisherId = record.PublisherId;
            FamilyName = record.FamilyName;
            FullName = record.FullName;
            Version = new PackageVersion
            {
                Major = (ushort)record.Version.Major,
                Minor = (ushort)record.Version.Minor,
                Build = (ushort)record.Version.Build,
                Revision = (ushort)record.Version.Revision,
            };
        }

        public string Name { get; }

        public string PublisherId { get; }

        public string FamilyName { get; }

        public string FullName { get; }

        public PackageVersion Version { get; }
    }

    public sealed class Package
    {
        internal Package(PackageRecord record)
        {
            Id = new PackageId(record);
            InstalledPath = record.InstalledPath;
        }

        public PackageId Id { get; }

        public string InstalledPath { get; }

        /// <summary>True when every file installed with the package is there, unchanged.</summary>
        public Task<bool> VerifyContentIntegrityAsync() => Task.FromResult(PackageStore.VerifyContent(Id.FullName, InstalledPath));
    }
}
