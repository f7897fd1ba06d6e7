/*
 * Defines event data with settable UserName and Password strings plus a matching handler delegate,
 * letting a subscriber supply credentials on the arguments it receives.
 */
using System;

namespace VeltaLio.Net
{
    public class ProxyAuthenticationRequiredEventArgs : EventArgs
    {
        public ProxyAuthenticationRequiredEventArgs()
            : base()
        {
        }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// EventHandler for a ProxyAuthenticationRequiredEventHandler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ProxyAuthenticationRequiredEventHandler(object sender, ProxyAuthenticationRequiredEventArgs e);
}
