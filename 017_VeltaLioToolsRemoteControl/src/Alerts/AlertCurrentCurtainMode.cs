using Newtonsoft.Json;

namespace VeltaLio.Tools.RemoteControl.Alerts
{
    /// <summary>
    /// This class implements alert data for the current curtain mode.
    /// </summary>
    public class AlertCurrentCurtainMode : AlertData
    {
        /// <summary>
        /// The enum is written as its number, not its name, unless a string enum converter is
        /// applied elsewhere.
        /// </summary>
        [JsonProperty("curtainMode")]
        public VeltaLio.Configuration.SessionInfo.CurtainModes CurtainMode { get; set; }
    }
}
