/*
 * Reads one WMI property value as text from the local computer's root\cimv2 namespace, returning
 * "notAvailable" instead of throwing.
 */
using VeltaLio.Diagnostics;
using Microsoft.Management.Infrastructure;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace VeltaLio.Windows.Utils.Helper
{
    public static class ManagementHelper
    {
        /// <summary>
        /// Accepts only a letter or underscore followed by letters, digits and underscores. Both
        /// names are spliced into WQL text, so input such as "Name FROM x" is rejected before any
        /// query is built.
        /// </summary>
        private static readonly Regex IdentifierPattern = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");

        /// <summary>
        /// Uses only the first instance returned. Blank or rejected names, an empty result, or a
        /// logged exception all give "notAvailable". For example, Win32_BIOS and SerialNumber build
        /// SELECT SerialNumber FROM Win32_BIOS.
        /// </summary>
        public static string GetClassProperty(string wmiClass, string wmiProperty)
        {
            string result = "notAvailable";
            try
            {
                if (!(string.IsNullOrWhiteSpace(wmiClass) || string.IsNullOrWhiteSpace(wmiProperty)))
                {
                    if (!IdentifierPattern.IsMatch(wmiClass) || !IdentifierPattern.IsMatch(wmiProperty))
                    {
                        return result;
                    }
                    // Passing null opens a session to the local computer.
                    using (var session = CimSession.Create(null))
                    {
                        using (var instance = session.QueryInstances("root\\cimv2", "WQL", $"SELECT {wmiProperty} FROM {wmiClass}").FirstOrDefault())
                        {
                            if (instance is not null)
                            {
                                // A null property value makes ToString throw, and the catch then
                                // leaves "notAvailable".
                                result = instance.CimInstanceProperties[wmiProperty].Value.ToString();
                            }
                            else
                            {
                                Logger.LogInformation(nameof(ManagementHelper), nameof(GetClassProperty), "CimInstance is null. Returning notAvailable");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogCritical(nameof(ManagementHelper), nameof(GetClassProperty), ex.Message);
            }
            return result;
        }
    }
}
