/*
 * Reads an embedded resource of the executing assembly as text, and can reinterpret that text as
 * JSON to produce an XML string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using VeltaLio.Diagnostics;
using Newtonsoft.Json;

namespace VeltaLio.Application.Localization
{
    public class LocalizationFileHelper
    {
        public static string GetFileContent(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            if (assembly != null)
            {
                try
                {
                    assembly.GetManifestResourceNames();
                    // Single throws unless exactly one resource name ends with resourceName, so
                    // the suffix must be unambiguous.
                    var name = assembly.GetManifestResourceNames().Single(str => str.EndsWith(resourceName));

                    using (Stream resFilestream = assembly.GetManifestResourceStream(name))
                    {
                        using (var sr = new StreamReader(resFilestream))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged, then fall through to the empty-string return.
                    Logger.LogError("LocalizationFileHelper", "GetFileContent", ex.Message);
                }
            }

            return string.Empty;
        }

        public static string GetFileContentAsXml(string resourceName)
        {
            var xml = GetFileContent(resourceName);
            if (!String.IsNullOrEmpty(xml))
            {
                // Json.NET expects the JSON to have one root property, which becomes the XML root
                // element.
                var xmlDoc = JsonConvert.DeserializeXmlNode(xml);

                return xmlDoc?.InnerXml.ToString() ?? "";
            }
            return string.Empty;
        }
    }
}
