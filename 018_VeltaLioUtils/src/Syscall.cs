using System.Runtime.InteropServices;

namespace VeltaLio.Utils
{
    /// <summary>
    /// Provides P/Invoke bindings to common Unix/Linux system calls.
    /// </summary>
    public static class Syscall
    {
        /// <summary>
        /// Returns the effective group identifier of the calling process.
        /// </summary>
        /// <returns>The effective group identifier.</returns>
        [DllImport("libc")]
        public static extern uint getegid();

        /// <summary>
        /// Returns the effective user identifier of the calling process.
        /// </summary>
        /// <returns>The effective user identifier.</returns>
        [DllImport("libc")]
        public static extern uint geteuid();

        /// <summary>
        /// Returns the real group identifier of the calling process.
        /// </summary>
        /// <returns>The real group identifier.</returns>
        [DllImport("libc")]
        public static extern uint getgid();

        /// <summary>
        /// Returns the real user identifier of the calling process.
        /// </summary>
        /// <returns>The real user identifier.</returns>
        [DllImport("libc")]
        public static extern uint getuid();

        /// <summary>
        /// Sets the effective group identifier of the calling process.
        /// </summary>
        /// <param name="egid">The effective group identifier.</param>
        /// <returns>0 on success, -1 on error.</returns>
        [DllImport("libc")]
        public static extern int setegid(uint egid);

        /// <summary>
        /// Sets the effective user identifier of the calling process.
        /// </summary>
        /// <param name="euid">The effective user identifier.</param>
        /// <returns>0 on success, -1 on error.</returns>
        [DllImport("libc")]
        public static extern int seteuid(uint euid);

        /// <summary>
        /// Changes the access permissions of a file.
        /// </summary>
        /// <param name="pathname">The file path.</param>
        /// <param name="mode">The new permission bits.</param>
        /// <returns>0 on success, -1 on error.</returns>
        [DllImport("libc", SetLastError=true)]
        public static extern int chmod(string pathname, int mode);

        /// <summary>
        /// C# has no octal literals, so these are the standard mode bits written in hex. For
        /// example, 0x100 equals octal 0400. OR them together for chmod: owner read/write plus
        /// group and others read is 0x100|0x80|0x20|0x4 = 0x1A4 = 420 decimal, which is octal 0644.
        /// </summary>
        public const int S_IRUSR = 0x100; /* Owner: read permission */
        public const int S_IWUSR = 0x80;  /* Owner: write permission */
        public const int S_IXUSR = 0x40;  /* Owner: execute permission */
        public const int S_IRGRP = 0x20;  /* Group: read permission */
        public const int S_IWGRP = 0x10;  /* Group: write permission */
        public const int S_IXGRP = 0x8;   /* Group: execute permission */
        public const int S_IROTH = 0x4;   /* Others: read permission */
        public const int S_IWOTH = 0x2;   /* Others: write permission */
        public const int S_IXOTH = 0x1;   /* Others: execute permission */
    }
}
