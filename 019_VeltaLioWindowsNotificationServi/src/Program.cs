/*
 * Entry point that picks one of two jobs from the command line and reports the outcome as a
 * NotificationServiceStatus exit code. With no arguments it starts a client executable from a
 * fixed path under Program Files. With an argument containing "pnh" it registers a push channel
 * through PushNotificationHelper and returns that helper's code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace VeltaLio.Windows.NotificationService
{
    internal static class Program
    {
        private static async Task<Int32> Main(String[] args)
        {
            try
            {
                if (args.Length == 0)
                {
                    // launch assist app
                    var programFilesFolderPath =
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    if (String.IsNullOrWhiteSpace(programFilesFolderPath))
                    {
                        return NotificationServiceStatus.Failure_FileOperation;
                    }
                    var assistPath =
                        $@"{programFilesFolderPath}{Path.DirectorySeparatorChar}Renvivan{Path.DirectorySeparatorChar}Workspace ONE Assist{Path.DirectorySeparatorChar}" +
                        @"VeltaLio.WPF.WindowsClient.exe";
                    // If the executable is missing, control falls out of the try block and the
                    // method returns UnknownArgument rather than a file error.
                    if (File.Exists(assistPath))
                    {
                        // Only the Process object is disposed here; the started program keeps
                        // running after this method returns.
                        using var processResult = Process.Start(assistPath);
                        return NotificationServiceStatus.Success;
                    }
                }
                else
                {
                    // Contains matches a substring, so an argument such as "-pnh" also selects
                    // this path; any other argument ends in UnknownArgument.
                    if (args[0].Contains("pnh"))
                    {
                        // save Push Notification Handle
                        var helper = new PushNotificationHelper();
                        return await helper.CreateAndSavePushNotificationChannelAsync();
                    }
                }
            }
            catch
            {
                return NotificationServiceStatus.FatalException;
            }
            return NotificationServiceStatus.UnknownArgument;
        }
    }
}
