namespace VeltaLio.Tools.RemoteControl.Alerts
{
    using Newtonsoft.Json;
    using System.Text;

    /// <summary>
    /// This class represents abstract form of all the alert data.
    /// Each alert class will derive from this base itself.
    /// </summary>
    public abstract class AlertData
    {
        /// <summary>
        /// Serializes the runtime type, so derived properties and their JsonProperty names are
        /// written, not only base members.
        /// </summary>
        public string GetAlertDataJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Encodes the JSON text as UTF-8 without a byte order mark, ready to send as a payload.
        /// </summary>
        public byte[] GetAlertDataJsonBytesUtf8()
        {
            return Encoding.UTF8.GetBytes(GetAlertDataJson());
        }
    }
}
