using System;
using System.Diagnostics;
using Microsoft.Win32;
using VeltaLio.Diagnostics;

namespace VeltaLio.Windows.Utils.Helper
{
    /// <summary>
    /// The installed programs as Windows lists them under Programs and Features (the Uninstall
    /// keys of HKLM, 64-bit and 32-bit views).
    /// </summary>
    public static class AppList
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        /// <summary>
        /// The uninstall command of the program whose display name is the product name:
        /// exePath is its UninstallString, args its QuietUninstallString (the silent form, which
        /// callers prefer). Both are empty when the program is not listed.
        /// </summary>
        public static (string exePath, string args) GetUninstallString(string product)
        {
            foreach (var keyName in UninstallKeys)
            {
                using (var uninstall = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (uninstall == null)
                    {
                        continue;
                    }

                    foreach (var appKeyName in uninstall.GetSubKeyNames())
                    {
                        using (var app = uninstall.OpenSubKey(appKeyName))
                        {
                            if (string.Equals(app?.GetValue("DisplayName") as string, product, StringComparison.OrdinalIgnoreCase))
                            {
                                return (app.GetValue("UninstallString") as string ?? string.Empty, app.GetValue("QuietUninstallString") as string ?? string.Empty);
                            }
                        }
                    }
                }
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Runs an uninstall command line ("program" arguments) and waits for it. True when it
        /// exits with 0; otherwise error holds what it wrote to its error output or its exit code.
        /// </summary>
        public static bool UninstallApp(string uninstallCommand, out string error)
        {
            error = string.Empty;
            var command = uninstallCommand.Trim();
            string fileName, arguments;
            if (command.StartsWith("\""))
            {
                var end = command.IndexOf('"', 1);
                fileName = end < 0 ? command.Trim('"') : command.Substring(1, end - 1);
                arguments = end < 0 ? string.Empty : command.Substring(end + 1).Trim();
            }
            else
            {
                var space = command.IndexOf(' ');
                fileName = space < 0 ? command : command.Substring(0, space);
                arguments = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
            }

            try
            {
                var startInfo = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                };
                using (var process = Process.Start(startInfo))
                {
                    var errorOutput = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                    {
                        return true;
                    }

                    error = string.IsNullOrWhiteSpace(errorOutput) ? $"Exit code {process.ExitCode}" : errorOutput.Trim();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(AppList), nameof(UninstallApp), ex.Message);
                error = ex.Message;
            }

            return false;
        }
    }
}
