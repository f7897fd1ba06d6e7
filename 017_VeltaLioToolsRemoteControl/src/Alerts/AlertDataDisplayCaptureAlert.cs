namespace VeltaLio.Tools.RemoteControl.Alerts
{
    using Newtonsoft.Json;

    /// <summary>
    /// This class represents the data format of display capture alert.
    /// Instance of this class will be serialized to send over the network.
    /// </summary>
    public class AlertDataDisplayCaptureAlert : AlertData
    {
        /// <summary>
        /// Define display capture alert data attribute name.
        /// </summary>
        public const string KEY_ALERT_CODE = "displayCaptureAlertCode";

        /// <summary>
        /// Define display capture alert details attribute name.
        /// </summary>
        public const string KEY_ALERT_DETAILS = "alertDetails";

        /// <summary>
        /// Enumerates possible alert code results.
        /// </summary>
        public enum DisplayCaptureAlertCode
        {
            /// <summary>
            /// No error, corresponds to ErrorStatus.NO_ERROR.
            /// </summary>
            NO_ERROR = 0,

            /// <summary>
            /// WIN_DXGI_ERROR, corresponds to (int)ErrorStatus.WIN_DXGI_ERROR.
            /// </summary>
            WIN_DXGI_ERROR = 5,

            /// <summary>
            /// SCREEN_IS_OFF, corresponds to (int)ErrorStatus.SCREEN_IS_OFF.
            /// </summary>
            SCREEN_IS_OFF = 6
        }

        /// <summary>
        /// Gets or sets the alert code.
        /// </summary>
        [JsonProperty("displayCaptureAlertCode")]
        public DisplayCaptureAlertCode AlertCode
        {
            // Defaults to NO_ERROR, so a new instance reports no capture problem until a code is
            // set.
            get;
            set;
        } = AlertDataDisplayCaptureAlert.DisplayCaptureAlertCode.NO_ERROR;

        /// <summary>
        /// Gets or sets details about the alert.
        /// </summary>
        [JsonProperty("alertDetails")]
        public string AlertDetails
        {
            // Left null by default; Json.NET writes it as "alertDetails": null unless the
            // serializer settings drop nulls.
            get;
            set;
        } = null;
    }
}
