using Microsoft.Win32;
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace VeltaLio.WPF.WindowsClient.Helper
{
    /// <summary>
    /// Checks whether the legacy mshtml-based WebBrowser control is registered
    /// and provides a plain-text fallback for HTML rendering.
    /// </summary>
    internal static class MshtmlWebBrowserSupport
    {
        /// <summary>
        /// Every pattern has a 1 s match timeout, so hostile or very large HTML cannot hang the UI
        /// thread.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Script and style blocks are removed as whole blocks first, so their contents are not
        /// left behind as text once the tags are stripped.
        /// </summary>
        private static readonly Regex ScriptPattern =
            new Regex(@"<script[^>]*>[\s\S]*?</script>", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeout);

        private static readonly Regex StylePattern =
            new Regex(@"<style[^>]*>[\s\S]*?</style>", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeout);

        private static readonly Regex TagPattern =
            new Regex(@"<[^>]+>", RegexOptions.Compiled, RegexTimeout);

        private static readonly Regex SpacePattern =
            new Regex(@"\s+", RegexOptions.Compiled, RegexTimeout);

        private const string MshtmlClsidKey = @"CLSID\{8856F961-340A-11D0-A96B-00C04FD705A2}\InprocServer32";

        /// <summary>
        /// Returns true when the mshtml InprocServer32 registration key exists
        /// on either the 32-bit or 64-bit registry hive.
        /// </summary>
        public static bool IsMshtmlWebBrowserRegistered()
        {
            try
            {
                // Checks both the native and the WOW6432Node registration, so the result holds for
                // 32-bit and 64-bit processes.
                using (var key = Registry.ClassesRoot.OpenSubKey(MshtmlClsidKey))
                using (var key64 = Registry.ClassesRoot.OpenSubKey(@"WOW6432Node\" + MshtmlClsidKey))
                {
                    return key != null || key64 != null;
                }
            }
            catch (Exception)
            {
                // Registry access errors are treated as the control not being available.
                return false;
            }
        }

        /// <summary>
        /// Strips basic HTML tags, scripts, and styles to produce plain text.
        /// </summary>
        public static string HtmlToPlainText(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return string.Empty;
            }

            try
            {
                // Each removal is replaced with a space so that neighbouring words do not merge.
                var result = ScriptPattern.Replace(html, " ");
                result = StylePattern.Replace(result, " ");
                result = TagPattern.Replace(result, " ");
                // Decoding comes after tag stripping, so encoded text such as &lt;b&gt; survives
                // as literal characters instead of being removed as a tag.
                result = WebUtility.HtmlDecode(result);
                return SpacePattern.Replace(result, " ").Trim();
            }
            catch (RegexMatchTimeoutException)
            {
                // A timeout in any pattern gives an empty string rather than partly stripped HTML.
                return string.Empty;
            }
        }
    }
}
