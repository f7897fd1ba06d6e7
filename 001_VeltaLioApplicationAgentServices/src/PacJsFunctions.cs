using System.IO;
using System.Linq;
using System.Reflection;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// Provides the JavaScript helper functions used when evaluating PAC files.
    /// </summary>
    public static class PacJsFunctions
    {
        /// <summary>
        /// Reads the resource file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private static string ReadResourceFile(string fileName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Matches the first manifest resource whose name ends with the file name, because
            // embedded names carry a namespace prefix.
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(fileName));

            // A missing resource gives an empty string rather than an exception, so Functions is
            // never null.
            if (string.IsNullOrWhiteSpace(resourceName))
                return string.Empty;

            using Stream stream = assembly.GetManifestResourceStream(resourceName);
            
            if (stream == null)
                return string.Empty;

            using StreamReader reader = new StreamReader(stream);
            
            return reader.ReadToEnd();
        }

        /// <summary>
        /// JavaScript helper functions for PAC file evaluation.
        /// </summary>
        public static readonly string Functions = ReadResourceFile("js.pacutils.js");
    }
}
