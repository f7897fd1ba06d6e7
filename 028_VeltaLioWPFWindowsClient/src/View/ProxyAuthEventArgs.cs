using System;

namespace VeltaLio.WPF.WindowsClient.View
{
    /// <summary>
    /// The proxy credentials the user typed in the Proxy view.
    /// </summary>
    public class ProxyAuthEventArgs : EventArgs
    {
        public ProxyAuthEventArgs(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }

        public string Password { get; }
    }
}
