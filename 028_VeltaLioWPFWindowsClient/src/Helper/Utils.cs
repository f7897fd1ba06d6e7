using LocalizationManager = VeltaLio.Application.Localization.InternationalizationManager;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

namespace VeltaLio.WPF.WindowsClient.Helper
{
    /// <summary>
    /// Exposes utlity functions to the application.
    /// </summary>
    /// <remarks>
    /// Utilities functions are created as a part of this class,
    /// if multiple view models or view controls consume them.
    /// 
    /// Utility function were created to reduce the development cost and duplication,
    /// if a particular function is repetitively used in the application, expose the same as a method
    /// in this class
    /// </remarks>
    public static class Utils
    {
        /// <summary>
        /// Verifies whether URI is valid or not
        /// </summary>
        /// <param name="uriString">URI string</param>
        /// <returns>boolean</returns>
        public static async Task<bool> IsValidUri(string uriString)
        {
            // Input without a scheme is treated as http, so a bare host such as "server.local"
            // parses as absolute. A null input throws here.
            if (!uriString.Contains(Uri.SchemeDelimiter))
            {
                uriString = Uri.UriSchemeHttp + Uri.SchemeDelimiter + uriString;
            }

            if (Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out Uri uri))
            {
                try
                {
                    // The check passes only if DNS resolves the host to at least one address. A
                    // lookup failure counts as invalid.
                    var ipHostEntry = await Dns.GetHostAddressesAsync(uri.DnsSafeHost);
                    return ipHostEntry.Length > 0;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the content of the embedded resource whose name ends with the given resource name
        /// </summary>
        /// <param name="assembly">assembly</param>
        /// <param name="resourceName">resource name</param>
        /// <returns>file content</returns>
        public static string GetFileContent(Assembly assembly, string resourceName)
        {
            if (assembly != null)
            {
                try
                {
                    // Single throws when no resource, or more than one, ends with resourceName.
                    // Both cases return an empty string through the catch.
                    string manifestResourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(resourceName));
                    using (var stream = assembly.GetManifestResourceStream(manifestResourceName))
                    using (var stringReader = new StreamReader(stream))
                    {
                        return stringReader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the file content based on given file startwith and extension
        /// </summary>
        /// <param name="fileExt">file extension</param>
        /// <param name="fileStart">file starts</param>
        /// <param name="localeIndex">locale index</param>
        /// <param name="isUnAttendedMode">boolean, if true returns unattended otherwise attended</param>
        /// <returns>file content</returns>
        public static string GetFileContent(string fileExt, string fileStart, int localeIndex, bool isUnAttendedMode = true)
        {
            string selectedCulteName = LocalizationManager.Instance.CurrentCulture.Name;
            string selectedLanguageName = LocalizationManager.Instance.CurrentCulture.TwoLetterISOLanguageName;

            if (fileStart.Equals("privacy", StringComparison.InvariantCultureIgnoreCase))
            {
                // "privacy" is widened to "privacy_unattended" or "privacy_attended" depending on
                // the mode.
                fileStart = isUnAttendedMode ? fileStart + "_unattended" : fileStart + "_attended";
            }

            foreach (var resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames()
                .Where(o => o.EndsWith(fileExt, StringComparison.InvariantCultureIgnoreCase)))
            {
                // The part before the extension is the name stem. For example,
                // Res.privacy_attended_de-DE.txt gives "privacy_attended_de-DE".
                string[] fileStarts = resourceName.Split('.');
                string privacyFileStart = fileStarts[fileStarts.Length - 2];
                // The first pass needs an exact culture match at localeIndex among the '_' parts.
                // localeIndex must lie within that split, or the call throws.
                if (privacyFileStart.StartsWith(fileStart, StringComparison.InvariantCultureIgnoreCase)
                    && privacyFileStart.Contains('_')
                    && privacyFileStart.Split('_')[localeIndex].Equals(selectedCulteName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return GetFileContent(Assembly.GetExecutingAssembly(), resourceName);
                }
            }

            // The second pass falls back to a language-only match. For example, a current culture
            // of de-AT matches a "de-DE" part through its "de" prefix.
            foreach (var resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames()
                            .Where(o => o.EndsWith(fileExt, StringComparison.InvariantCultureIgnoreCase)))
            {
                string[] fileStarts = resourceName.Split('.');
                string privacyFileStart = fileStarts[fileStarts.Length - 2];
                if (privacyFileStart.StartsWith(fileStart, StringComparison.InvariantCultureIgnoreCase)
                    && privacyFileStart.Contains('_')
                    && privacyFileStart.Split('_')[localeIndex].StartsWith(selectedLanguageName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return GetFileContent(Assembly.GetExecutingAssembly(), resourceName);
                }
            }

            // Empty when neither the culture nor the language has a matching resource.
            return string.Empty;
        }
    }
}
