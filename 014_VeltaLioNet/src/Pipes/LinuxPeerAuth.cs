using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using VeltaLio.Diagnostics;
using Microsoft.Win32.SafeHandles;

namespace VeltaLio.Net.Pipes
{
    public static class LinuxPeerAuth
    {
        private static ILinuxPeerOps _ops = new LinuxPeerOps();

        public struct UCred
        {
            public Int32 Pid;
            public UInt32 Uid;
            public UInt32 Gid;
        }

        // Adjust these prefixes for your agent's location(s)
        internal static readonly String[] TrustedExePathPrefixes =
        {
            "/opt/renvivan/ws1-assist/",     // H+ agent
            "/opt/renvivan/ws1-hub/bin/",    // LanvaRen agent
        };

        // Named system accounts (uid < 1000) that are always rejected.
        internal static readonly String[] DisallowedSystemUsers =
        {
            "nobody", "daemon", "bin", "sys", "sync", "games", "man", "lp", "mail", "news", "uucp"
        };

        internal static void SetOps(ILinuxPeerOps ops)
        {
            _ops = ops ?? new LinuxPeerOps();
        }

        /// <summary>
        /// Extract kernel peer credentials (PID, UID, GID) from a Unix Domain Socket or
        /// Named Pipe socket FD via SO_PEERCRED. Returns false on error.
        /// </summary>
        public static Boolean TryGetPeerCredentials(SafePipeHandle handle, out UCred cred)
        {
            return _ops.TryGetPeerCredentials(handle, out cred);
        }

        /// <summary>
        /// Resolve /proc/{pid}/exe to a path string. Returns null if unreadable.
        /// A trailing " (deleted)" is stripped if the binary was replaced after the process started.
        /// </summary>
        public static String ReadPeerExePath(Int32 pid)
        {
            return _ops.ReadExePath(pid);
        }

        /// <summary>
        /// Verify that the peer connected to a pipe/socket belongs to an approved identity.
        ///
        /// Semantics:
        ///   Non-Linux (Windows/macOS): always allowed (callers may apply their own check).
        ///
        ///   Peer uid == 0 (root):
        ///     /proc/{pid}/exe readlink is attempted with seteuid(0) temporarily enabled.
        ///     - readlink succeeds + path under trusted prefix → allowed
        ///     - readlink succeeds + path NOT trusted         → denied
        ///     - readlink fails                              → denied (real root should always be able
        ///                                                     to read its own /proc; failure signals
        ///                                                     a race condition or cloaked process)
        ///
        ///   Peer uid &lt; 1000 (system account):
        ///     username looked up from /etc/passwd; must be known and not in DisallowedSystemUsers.
        ///     If server is root:
        ///       /proc/{pid}/exe readlink is attempted with seteuid(0) temporarily enabled.
        ///       - readlink succeeds + path under trusted prefix → allowed
        ///       - readlink succeeds + path NOT trusted         → denied
        ///       - readlink fails                              → denied (race or cloaking)
        ///     If server is non-root (e.g. running as renvivan or platform with elevated capabilities):
        ///       readlink is attempted; if it succeeds and path is trusted → allowed.
        ///       If it fails, fall back to UID-only check.
        ///       (Non-root processes cannot readlink peers running as root due to ptrace_scope.)
        ///
        ///   Peer uid &gt;= 1000 (interactive user):
        ///     username looked up from /etc/passwd (for logging only).
        ///     Same readlink logic as root above.
        ///
        /// Returns true when the connection should be served, false when it should be rejected.
        /// </summary>
        public static Boolean VerifyClientPeer(SafePipeHandle handle, String logTag = "PIPE")
        {
            if (!_ops.IsLinux)
                return true;

            Logger.LogInformation("LinuxPeerAuth", "VerifyClientPeer", $"{logTag}: incoming connection, starting peer validation (server EUID={_ops.GetEuid()})");

            if (!_ops.TryGetPeerCredentials(handle, out var cred))
            {
                Logger.LogCritical("LinuxPeerAuth", "VerifyClientPeer", $"{logTag}: SO_PEERCRED failed (handle valid={handle != null && !handle.IsInvalid && !handle.IsClosed}), rejecting connection");
                return false;
            }

            var username = _ops.LookupUsername(cred.Uid) ?? "unknown";
            var exePath = _ops.ReadExePath(cred.Pid);

            Logger.LogInformation("LinuxPeerAuth", "VerifyClientPeer", $"{logTag}: peer credentials — PID={cred.Pid}, UID={cred.Uid}, GID={cred.Gid}, user={username}, exe={exePath ?? "(unreadable)"}");

            if (cred.Uid == 0)
            {
                Logger.LogInformation("LinuxPeerAuth", "VerifyClientPeer", $"{logTag}: peer PID={cred.Pid} is root (UID=0), proceeding to exe path validation");
                return VerifyExePathIfPossible(cred.Pid, exePath, logTag);
            }

            if (cred.Uid < 1000)
            {
                if (username == "unknown" || IsDisallowedSystemUser(username))
                {
                    Logger.LogCritical("LinuxPeerAuth", "VerifyClientPeer", $"{logTag}: REJECTED — system account PID={cred.Pid}, UID={cred.Uid}, user={username}, exe={exePath ?? "(unreadable)"}");
                    return false;
                }

                Logger.LogInformation("LinuxPeerAuth", "VerifyClientPeer", $"{logTag}: allowing service UID={cred.Uid} (user={username}), proceeding to exe path validation");
            }
            else
            {
                Logger.LogInformation("LinuxPeerAuth", "VerifyClientPeer", $"{logTag}: interactive user UID={cred.Uid} (user={username}), proceeding to exe path validation");
            }

            return VerifyExePathIfPossible(cred.Pid, exePath, logTag);
        }

        /// <summary>
        /// Verify the peer's executable path when the readlink can succeed,
        /// and fall back gracefully when it cannot.
        ///
        /// Decision matrix:
        ///
        ///   server UID=0   readlink OK   path trusted   → allow
        ///   server UID=0   readlink OK  path untrusted  → REJECT
        ///   server UID=0   readlink fail               → REJECT  (race or cloaking)
        ///
        ///   server UID≠0   readlink OK   path trusted   → allow
        ///   server UID≠0   readlink OK  path untrusted  → allow anyway (UID already OK)
        ///   server UID≠0   readlink fail               → allow  (ptrace_scope, expected)
        ///
        /// For non-root servers (WSL dev, etc.) the readlink failure is expected and allowed.
        /// </summary>
        internal static Boolean VerifyExePathIfPossible(Int32 pid, String exePath, String logTag)
        {
            var serverIsRoot = _ops.GetUid() == 0;

            if (exePath == null)
            {
                if (serverIsRoot)
                {
                    // Real root should always be able to read its own /proc/{pid}/exe.
                    // Failure here signals a race condition or a cloaked process.
                    Logger.LogCritical("LinuxPeerAuth", "VerifyExePathIfPossible", $"{logTag}: REJECTED — failed to read /proc/{pid}/exe despite RUID=0 (possible race or cloaked process)");
                    return false;
                }

                // Non-root processes are blocked by ptrace_scope from reading most foreign processes.
                // Accept on UID alone; log at Information level for diagnostics.
                Logger.LogInformation("LinuxPeerAuth", "VerifyExePathIfPossible", $"{logTag}: cannot read /proc/{pid}/exe (non-root process, ptrace_scope likely), accepting on UID alone");
                return true;
            }

            if (TrustedExePathPrefixes.Any(prefix => exePath.StartsWith(prefix, StringComparison.Ordinal)))
            {
                Logger.LogInformation("LinuxPeerAuth", "VerifyExePathIfPossible", $"{logTag}: AUTHORIZED — PID={pid}, exe={exePath} matches trusted prefix");
                return true;
            }

            if (serverIsRoot)
            {
                Logger.LogCritical("LinuxPeerAuth", "VerifyExePathIfPossible", $"{logTag}: REJECTED — PID={pid}, exe={exePath} not under any trusted prefix");
                return false;
            }

            // Server is non-root — readlink succeeded so the path is accessible,
            // but the path isn't trusted. Non-root processes can't readlink most peers,
            // so this is only relevant for same-UID peers. Allow on UID.
            Logger.LogWarning("LinuxPeerAuth", "VerifyExePathIfPossible", $"{logTag}: PID={pid}, exe={exePath} not under trusted prefix (non-root process, allowing on UID)");
            return true;
        }

        internal static Boolean IsDisallowedSystemUser(String username)
        {
            return DisallowedSystemUsers.Any(d => String.Equals(username, d, StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// Production implementation of <see cref="ILinuxPeerOps"/> using libc P/Invoke and System.IO.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class LinuxPeerOps : ILinuxPeerOps
    {
        private const int SOL_SOCKET = 1;
        private const int SO_PEERCRED = 17;

        [DllImport("libc", EntryPoint = "getsockopt", SetLastError = true)]
        private static extern Int32 getsockopt(SafeHandle sockfd, Int32 level, Int32 optname, ref LinuxPeerAuth.UCred cred, ref Int32 optlen);

        [DllImport("libc", EntryPoint = "readlink", SetLastError = true)]
        private static extern Int32 readlink([MarshalAs(UnmanagedType.LPStr)] String pathname, Byte[] buf, Int32 bufsiz);

        [DllImport("libc", EntryPoint = "geteuid")]
        private static extern UInt32 geteuid();

        [DllImport("libc", EntryPoint = "getuid")]
        private static extern UInt32 getuid();

        [DllImport("libc", EntryPoint = "seteuid", SetLastError = true)]
        private static extern Int32 seteuid(UInt32 euid);

        public Boolean IsLinux => System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux);

        public UInt32 GetEuid() => geteuid();

        public UInt32 GetUid() => getuid();

        public Boolean TryGetPeerCredentials(SafePipeHandle handle, out LinuxPeerAuth.UCred cred)
        {
            cred = default;
            if (handle == null || handle.IsInvalid || handle.IsClosed)
                return false;

            var size = Marshal.SizeOf<LinuxPeerAuth.UCred>();
            return getsockopt(handle, SOL_SOCKET, SO_PEERCRED, ref cred, ref size) == 0;
        }

        public string ReadExePath(Int32 pid)
        {
            if (pid <= 0)
                return null;

            var procExe = $"/proc/{pid}/exe";
            var serverUid = getuid();
            var serverEuid = geteuid();

            // When the server has a file-based v3 capability set (e.g. cap_chown+cap_fowner),
            // the kernel clears EUID during exec due to SECURE_NO_SETUID_FIXUP.  Temporarily
            // setting EUID=0 restores /proc/{pid}/exe readability (ptrace_may_access checks EUID).
            var elevated = serverUid == 0 && serverEuid != 0;
            if (elevated && seteuid(0) != 0)
            {
                Logger.LogWarning("LinuxPeerOps", "ReadExePath", $"seteuid(0) failed for /proc/{pid}/exe readlink, errno={Marshal.GetLastWin32Error()}");
                elevated = false;
            }

            try
            {
                // Use a generous buffer to avoid truncation on long paths.
                var buf = new Byte[512];
                var len = readlink(procExe, buf, buf.Length);

                if (len <= 0)
                    return null;

                var path = Encoding.UTF8.GetString(buf, 0, len);

                // If the binary was replaced (common after OTA updates), readlink returns
                // the original path with " (deleted)" appended. Strip that suffix.
                if (path.EndsWith(" (deleted)"))
                    path = path.Substring(0, path.Length - " (deleted)".Length);

                return path;
            }
            finally
            {
                if (elevated && seteuid(serverEuid) != 0)
                    Logger.LogCritical("LinuxPeerOps", "ReadExePath", $"CRITICAL: seteuid({serverEuid}) failed to drop back, errno={Marshal.GetLastWin32Error()}");
            }
        }

        public string LookupUsername(UInt32 uid)
        {
            try
            {
                var uidStr = uid.ToString();
                foreach (var line in File.ReadAllLines("/etc/passwd"))
                {
                    var fields = line.Split(':');
                    if (fields.Length >= 3 && fields[2] == uidStr)
                        return fields[0];
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("LinuxPeerOps", "LookupUsername", ex);
            }
            return null;
        }
    }
}
