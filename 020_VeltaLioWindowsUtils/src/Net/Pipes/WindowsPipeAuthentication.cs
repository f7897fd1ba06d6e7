using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32.SafeHandles;
using VeltaLio.Diagnostics;

namespace VeltaLio.Windows.Net.Pipes
{
    /// <summary>
    /// Identifies the processes at both ends of a pipe and compares the signatures of their
    /// executables, so only programs signed like the agent may talk to it.
    /// </summary>
    public static class WindowsPipeAuthentication
    {
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const int MAX_PATH_LENGTH = 32767;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(SafePipeHandle pipe, out uint clientProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint serverProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "QueryFullProcessImageNameW")]
        private static extern bool QueryFullProcessImageName(IntPtr process, uint flags, StringBuilder exeName, ref uint size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The executable of the process at the client end of the pipe; null if it cannot be read.
        /// </summary>
        public static string GetClientExecutablePath(SafePipeHandle pipeHandle)
        {
            if (!GetNamedPipeClientProcessId(pipeHandle, out var processId))
            {
                Logger.LogError(nameof(WindowsPipeAuthentication), nameof(GetClientExecutablePath), $"GetNamedPipeClientProcessId failed, error {Marshal.GetLastWin32Error()}");
                return null;
            }

            return GetProcessExecutablePath(processId);
        }

        /// <summary>
        /// The executable of the process at the server end of the pipe; null if it cannot be read.
        /// </summary>
        public static string GetServerExecutablePath(SafePipeHandle pipeHandle)
        {
            if (!GetNamedPipeServerProcessId(pipeHandle, out var processId))
            {
                Logger.LogError(nameof(WindowsPipeAuthentication), nameof(GetServerExecutablePath), $"GetNamedPipeServerProcessId failed, error {Marshal.GetLastWin32Error()}");
                return null;
            }

            return GetProcessExecutablePath(processId);
        }

        private static string GetProcessExecutablePath(uint processId)
        {
            var process = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (process == IntPtr.Zero)
            {
                Logger.LogError(nameof(WindowsPipeAuthentication), nameof(GetProcessExecutablePath), $"OpenProcess({processId}) failed, error {Marshal.GetLastWin32Error()}");
                return null;
            }

            try
            {
                var size = (uint)MAX_PATH_LENGTH;
                var exeName = new StringBuilder(MAX_PATH_LENGTH);
                if (!QueryFullProcessImageName(process, 0, exeName, ref size))
                {
                    Logger.LogError(nameof(WindowsPipeAuthentication), nameof(GetProcessExecutablePath), $"QueryFullProcessImageName({processId}) failed, error {Marshal.GetLastWin32Error()}");
                    return null;
                }

                return exeName.ToString();
            }
            finally
            {
                CloseHandle(process);
            }
        }

        /// <summary>
        /// True when both files carry a signature and were signed with the same certificate.
        /// </summary>
        public static bool VerifyFileSignature(FileInfo serverFile, FileInfo clientFile)
        {
            try
            {
                var serverCertificate = X509Certificate.CreateFromSignedFile(serverFile.FullName);
                var clientCertificate = X509Certificate.CreateFromSignedFile(clientFile.FullName);
                var verified = serverCertificate.GetCertHashString() == clientCertificate.GetCertHashString();
                Logger.LogInformation(nameof(WindowsPipeAuthentication), nameof(VerifyFileSignature), $"{clientFile.FullName} signed by {clientCertificate.Subject}, {serverFile.FullName} by {serverCertificate.Subject}: {(verified ? "same" : "different")} signer");
                return verified;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(WindowsPipeAuthentication), nameof(VerifyFileSignature), $"{clientFile?.FullName} / {serverFile?.FullName}: {ex.Message}");
                return false;
            }
        }
    }
}
