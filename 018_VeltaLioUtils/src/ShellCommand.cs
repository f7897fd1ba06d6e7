/*
 * Starts a program directly rather than through the OS shell, captures its standard output and
 * returns it after the process exits. Any exception, such as a program that cannot be started,
 * gives an empty string.
 */
using System.Diagnostics;

namespace VeltaLio.Utils
{
    /// <summary>
    /// A simple shell command executer.
    /// </summary>
    public static class ShellCommand
    {
        /// <summary>
        /// Executes the specified shell command.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns>The standardOutput.</returns>
        public static string Execute(string cmd, string arguments)
        {
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo()
                    {
                        FileName = cmd,
                        Arguments = arguments,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true
                    };

                    process.Start();
                    // Output is read to the end before waiting, so a full output pipe cannot block
                    // the child while this thread waits for it to exit.
                    string shellOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    return shellOutput;
                }
            }
            catch
            {
            }

            return string.Empty;
        }
    }
}
