namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// Abstraction over Linux-specific operations used by <see cref="LinuxPeerAuth"/>.
    /// Allows unit tests to inject fake peer credentials and exe paths without real libc calls.
    /// </summary>
    public interface ILinuxPeerOps
    {
        bool IsLinux { get; }
        uint GetEuid();
        uint GetUid();
        bool TryGetPeerCredentials(Microsoft.Win32.SafeHandles.SafePipeHandle handle, out LinuxPeerAuth.UCred cred);
        string ReadExePath(int pid);
        string LookupUsername(uint uid);
    }
}
