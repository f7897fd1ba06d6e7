/*
 * Holds the reason curtain mode was disabled, serialized through the AlertData base under the key
 * reasonCode; with no enum converter shown, Newtonsoft writes the number, so Fault becomes 3.
 */
using Newtonsoft.Json;

namespace VeltaLio.Tools.RemoteControl.Alerts
{
    /// <summary>
    /// This class implements curtain mode disabled details.
    /// </summary>
    public class AlertCurtainModeDisabled : AlertData
    {
        /// <summary>
        /// Must stay equal to the JsonProperty name below.
        /// </summary>
        public const string KEY_REASON_CODE = "reasonCode";

        [JsonProperty("reasonCode")]
        public CurtainModeDisabledReason ReasonCode { get; set; }
    }

    public enum CurtainModeDisabledReason
    {
        SessionEnded = 0,
        DisabledByUser = 1,
        SecurityFailure = 2,
        Fault = 3,
    }
}
