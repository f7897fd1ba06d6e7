using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Security.Authentication;

namespace VeltaLio.Net
{
    //This class represents the argument for the ProxyAuthenticationRequiredEventHandler event.
    public class ProxyAuthenticationRequiredEventArgs : CancelEventArgs
    {
        public IList<AuthenticationType> SupportedAuthSchemes { get; }

        public NetworkCredential Credentials { get; set; }

        public ProxyAuthenticationRequiredEventArgs()
        {
            SupportedAuthSchemes = new List<AuthenticationType> { AuthenticationType.KERBEROS };
        }
    }

    /// <summary>
    /// EventHandler for a ProxyAuthenticationRequiredEventHandler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ProxyAuthenticationRequiredEventHandler(object sender, ProxyAuthenticationRequiredEventArgs e);
}
