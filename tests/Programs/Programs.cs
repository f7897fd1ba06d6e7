using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace VeltaLio.Tests.Programs
{
    /// <summary>
    /// The programs share the package store setting, /usr/share and the registry, so their tests run one at a time.
    /// </summary>
    [CollectionDefinition("Programs", DisableParallelization = true)]
    public class ProgramsCollection
    {
    }

    internal static class Programs
    {
        public static readonly string TestDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Package stores and bundles of this run; the next run clears it.</summary>
        public static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "veltalio-program-tests");

        static Programs()
        {
            if (Directory.Exists(TempRoot))
            {
                Directory.Delete(TempRoot, true);
            }
        }

        /// <summary>Runs the program's Main in this process; null for a void Main.</summary>
        public static object Main(string assembly, params string[] args) =>
            Assembly.Load(assembly).EntryPoint.Invoke(null, new object[] { args });

        /// <summary>The program as its own process (mono), with the stand-in libraries on the library path.</summary>
        public static ProcessStartInfo StartInfo(string exe, string arguments)
        {
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(TestDir, exe)}\" {arguments}") { UseShellExecute = false };
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = TestDir;
            return info;
        }

        /// <summary>Runs the program as its own process and waits for its exit code.</summary>
        public static int Run(string exe, params string[] args)
        {
            using (var process = Process.Start(StartInfo(exe, string.Join(" ", args))))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>A new, empty package store for the WinRT stand-in (and the C stand-ins that read it).</summary>
        public static string NewPackageStore()
        {
            var store = Path.Combine(TempRoot, "store-" + Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("WINRT_PACKAGE_STORE", store);
            return store;
        }
    }
}
