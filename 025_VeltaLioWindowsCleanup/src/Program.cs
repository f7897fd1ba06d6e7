/*
 * Removes what an installed agent leaves behind: a registry value and subkey in both the
 * current-user and local-machine hives, a running Windows service, two named processes, and policy
 * and settings files plus a Data folder under the common application data folder. Main runs these
 * steps in a fixed order: registry, then service, processes and files. Each helper catches and
 * logs its own exceptions, so one failed step does not stop the later ones. Logging goes to a text
 * file in the temp folder, and that channel is registered before any other call.
 */
namespace VeltaLio.Windows.Cleanup
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;

    using Microsoft.Win32;

    using VeltaLio.Diagnostics;
    using System.Diagnostics;

    internal static class Program
    {
        /// <summary>
        /// Process timeout in milliseconds
        /// </summary>
        private const int ProcessMillisecondTimeout = 10000;

        private static void Main(string[] args)
        {
            LogLevel logLevel = LogLevel.Verbose;
            // Verbose is the level passed to the channel, so every Begin, End and per-item message
            // from the helpers is written to the file.
            Logger.AddChannel(new TextFileLoggingChannel("aplog-cleanup", Path.Combine(Path.GetTempPath()), logLevel));
            Logger.LogVerbose("Program", "Main", "Cleanup starting...");
            // Both calls use the same subkey path; only the hive and the value removed from the
            // product subkey differ.
            DeleteRegistry(@"SOFTWARE\Renvivan", Registry.CurrentUser, "Shortcut");
            DeleteRegistry(@"SOFTWARE\Renvivan", Registry.LocalMachine, "InstallPath");

            try
            {
                // The service is stopped and the processes are killed before files are deleted,
                // since files still held open by them could fail to delete.
                StopService("Workspace ONE Assist", ProcessMillisecondTimeout);
                CloseProcesses();
                DeleteFiles();
            }
            catch (Exception e)
            {
                Logger.LogError("Program", "Main", e.Message);
            }

            Logger.LogVerbose("Program", "Main", "Cleanup END.");
        }

        private static void DeleteRegistry(string subKeyPath, RegistryKey registryKey, string valueToDelete)
        {
            Logger.LogVerbose("Program", "DeleteRegistry", "DeleteRegistry Begin");

            try
            {
                string productName = "Assist";

                // Opened writable so the child value and subkey can be removed; if the path is
                // absent this yields null and the ?. check below skips all work.
                using (var subKey = registryKey.OpenSubKey(subKeyPath, true))
                {
                    if (subKey?.OpenSubKey(productName) != null)
                    {
                        // Finds the child's stored name case-insensitively, which is the name then
                        // opened writable.
                        string deviceKey = subKey.GetSubKeyNames().FirstOrDefault(key => key.Equals(productName, StringComparison.InvariantCultureIgnoreCase));

                        if (!string.IsNullOrWhiteSpace(deviceKey))
                        {
                            using (var deviceSubKey = subKey.OpenSubKey(deviceKey, true))
                            {
                                // DeleteValue throws if the value is absent, which lands in the
                                // catch and skips the subkey deletion below.
                                deviceSubKey.DeleteValue(valueToDelete);
                            }
                        }

                        // DeleteSubKey throws if the product key still has child subkeys; that is
                        // caught and logged.
                        subKey.DeleteSubKey(productName);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Program", "DeleteRegistry", "DeleteRegistry Exception: " + e.Message);
            }

            Logger.LogVerbose("Program", "DeleteRegistry", "DeleteRegistry End");
        }

        private static void StopService(string serviceName, int timeoutMilliseconds)
        {
            Logger.LogVerbose("Program", "StopService", "StopService Begin");
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                    // Stop throws if the service does not exist or cannot be stopped, for example
                    // when it is already stopped; the catch logs it and cleanup goes on.
                    service.Stop();
                    Logger.LogVerbose("Program", "StopService", "Invoked stop service");
                    // Throws a timeout exception if the service is not Stopped within the timeout,
                    // which is logged like any other failure.
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    Logger.LogVerbose("Program", "StopService", "Waited for service to stop");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Program", "StopService", "StopService " + e.Message);
            }

            Logger.LogVerbose("Program", "StopService", "StopService End");
        }

        private static void CloseProcesses()
        {
            Logger.LogVerbose("Program", "CloseProcesses", "Begin");
            try
            {
                Process[] processes;
                // Process names are given without the .exe extension; no match yields an empty
                // array and no kill.
                processes = Process.GetProcessesByName("VeltaLio.Windows.Agent.App");
                foreach (var proc in processes)
                {
                    Logger.LogVerbose("Program", "CloseProcesses", "Closing VeltaLio.Windows.Agent.App");
                    // An exception from any Kill ends the whole method, so later processes in
                    // either list are left running.
                    proc.Kill();
                }

                processes = Process.GetProcessesByName("VeltaLio.WPF.WindowsClient");
                foreach (var proc in processes)
                {
                    Logger.LogVerbose("Program", "CloseProcesses", "Closeing VeltaLio.WPF.WindowsClient");
                    proc.Kill();
                }

                // Kill does not wait for exit; the one-second pause gives the processes time to
                // release files before DeleteFiles runs.
                System.Threading.Thread.Sleep(1000);
                Logger.LogVerbose("Program", "CloseProcesses", "End");
            }
            catch (Exception ex)
            {
                Logger.LogError("Program", "CloseProcesses", "Exception " + ex);
            }
        }

        private static void DeleteFiles()
        {
            try
            {
                Logger.LogVerbose("Program", "DeleteFiles", "Begin");
                // These are exact file names used as search patterns, matched in the folder and
                // every subfolder.
                string[] filePatterns = new string[] { "clientpolicy.json", "securitypolicy.json", "settings.json" };
                string assistFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Assist");
                Logger.LogVerbose("Program", "DeleteFiles", "AssistFolderPath - " + assistFolderPath);
                var dirInfo = new DirectoryInfo(assistFolderPath);
                // GetFiles throws if the Assist folder does not exist, which skips both the file
                // and the Data folder deletion.
                var files = filePatterns.SelectMany(searchPattern => dirInfo.GetFiles(searchPattern, SearchOption.AllDirectories)).ToArray();

                foreach (var file in files)
                {
                    Logger.LogVerbose("Program", "DeleteFiles", "Delete file - " + file.FullName);
                    file.Delete();
                }

                var dataFolderPath = Path.Combine(assistFolderPath, "Data");

                if (Directory.Exists(dataFolderPath))
                {
                    Logger.LogVerbose("Program", "DeleteFiles", "Delete Directory - " + dataFolderPath);
                    // Recursive delete removes the Data folder with everything inside it.
                    Directory.Delete(dataFolderPath, true);
                }

                Logger.LogVerbose("Program", "DeleteFiles", "End");
            }
            catch (Exception ex)
            {
                Logger.LogError("Program", "DeleteFiles", "Exception : " + ex);
            }
        }
    }
}
