namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// Data of "view.ui.proxy": the credentials the user typed for the web proxy.
    /// </summary>
    public class ProxyCredential
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Data of "view.ui.getlatestlocalepolicies".
    /// </summary>
    public class LocaleInfo
    {
        public string Locale { get; set; }
    }

    /// <summary>
    /// Reply carrying a plain true/false outcome.
    /// </summary>
    public class StatusInfo
    {
        public bool Status { get; set; }
    }
}
