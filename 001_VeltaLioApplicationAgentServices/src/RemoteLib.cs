using System;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// Neither overload evaluates the PAC script. Both return the target URI as text, which means a
    /// direct connection. A null URI throws.
    /// </summary>
    public static class RemoteLib
    {
        /// <summary>
        /// Pacs the script.
        /// </summary>
        /// <param name="pacScript">The pac script.</param>
        /// <param name="uriToResolve">The URI to resolve.</param>
        /// <returns></returns>
        public static string ExecutePacScript(string pacScript, Uri uriToResolve)
        {
            return uriToResolve.ToString();
        }

        /// <summary>
        /// Executes the pac script.
        /// </summary>
        /// <param name="pacScruptUri">The pac scrupt URI.</param>
        /// <param name="uriToResolve">The URI to resolve.</param>
        /// <returns></returns>
        public static string ExecutePacScript(Uri pacScruptUri, Uri uriToResolve)
        {
            return uriToResolve.ToString();
        }
    }
}
