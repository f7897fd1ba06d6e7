/*
 * Turns a semicolon-separated shortcut string into a ShortcutStructV1 holding a path and
 * arguments. Each segment whose name is "data" or "args" (in any case) is handled in input order.
 * A data segment is parsed as XML and may set both path and args. An args segment sets args
 * directly. Later segments overwrite earlier values, so the order of segments decides the result.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using VeltaLio.Diagnostics;

namespace VeltaLio.Application.Agent.Services.RemoteControl.Common
{
    public static class ShortcutHelper
    {
        public static ShortcutStructV1 Parse(string input)
        {
            // Null or blank input gives null rather than an empty struct.
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            ShortcutStructV1 parsedData = new ShortcutStructV1();
            var settings = input.Split(';');

            foreach (var set in settings)
            {
                // The Length > 4 check keeps Substring(5) in range. Index 5 skips the four-letter
                // key plus one separator character, so "data=<x/>" yields "<x/>".
                if (set.Length > 4 && set.ToLower().StartsWith("data"))
                {
                    ParseXML(set.Substring(5, set.Length - 5), parsedData);
                }
                else if (set.Length > 4 && set.ToLower().StartsWith("args"))
                {
                    // Surrounding double quotes are removed. A value of "\"a b\"" becomes "a b".
                    parsedData.args = set.Substring(5, set.Length - 5)?.Trim(new char[] { '"' });

                    // special case, if path is not set URL can be given to as args, which we want to open in Default Browser
                    if (string.IsNullOrWhiteSpace(parsedData.path))
                    {
                        if (!string.IsNullOrWhiteSpace(parsedData.args) && parsedData.args.StartsWith("https://") && Uri.IsWellFormedUriString(parsedData.args, UriKind.Absolute))
                        {
                            parsedData.path = "BROWSER";
                        }
                    }
                }
            }

            return parsedData;
        }

        /// <summary>
        /// XML errors are logged and swallowed. Any fields already set stay as they were, and Parse
        /// carries on with the next segment.
        /// </summary>
        private static void ParseXML(string data, ShortcutStructV1 shortcutData)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(data))
                {
                    return;
                }

                // The quotes are trimmed before the blank check is repeated, because a segment of
                // just "\"\"" is empty only after trimming.
                data = data.Trim(new char[] { '"' });

                if (string.IsNullOrWhiteSpace(data))
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data)))
                {
                    doc.Load(ms);
                    using (var pathNode = doc.SelectNodes("/shortcut/path"))
                    {
                        foreach (XmlNode node in pathNode)
                        {
                            if (node == null)
                            {
                                continue;
                            }

                            if (node.Name != "path")
                            {
                                continue;
                            }

                            // When there are several /shortcut/path nodes, the last one's text
                            // wins.
                            shortcutData.path = node.InnerText;
                        }
                    }

                    using (var argsNode = doc.SelectNodes("/shortcut/args"))
                    {
                        foreach (XmlNode node in argsNode)
                        {
                            if (node == null)
                            {
                                continue;
                            }

                            if (node.Name != "args")
                            {
                                continue;
                            }

                            // This overwrites any args set by an earlier args segment. A later
                            // args segment will overwrite it in turn.
                            shortcutData.args = node.InnerText;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"LaunchShortcuts ParseXML:{ex}", "EXCEPTION");
            }
        }
    }
}
