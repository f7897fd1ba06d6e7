/*
 * Exposes the file system security handler as its only member.
 */
namespace VeltaLio.Device.Sys
{
    public interface ISecurity
    {
        IFileSystemSecurity FileSystemSecurity { get; }
    }
}
