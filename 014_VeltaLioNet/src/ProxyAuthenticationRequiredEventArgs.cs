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
}
