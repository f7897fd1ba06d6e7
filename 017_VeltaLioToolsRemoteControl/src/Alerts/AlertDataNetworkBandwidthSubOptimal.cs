namespace VeltaLio.Tools.RemoteControl.Alerts
{
    using Newtonsoft.Json;

    /// <summary>
    /// This class represents the data format of network bandwidth sub-optimal alert.
    /// Instance of this class will be serialized to send over the network.
    /// </summary>
    public class AlertDataNetworkBandwidthSubOptimal : AlertData
    {
        #region Public Constants

        /// <summary>
        /// Define low bitrate attribute name.
        /// </summary>
        public const string KEY_LOW_BITRATE = "lowBitrate";

        /// <summary>
        /// Define high latency attribute name.
        /// </summary>
        public const string KEY_HIGH_LATENCY = "highLatency";

        #endregion Public Constants

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether low bitrate found.
        /// </summary>
        [JsonProperty("lowBitrate")]
        public bool LowBitrate
        {
            // Both flags start false, so an alert names only the conditions that were actually
            // detected.
            get;
            set;
        } = false;

        /// <summary>
        /// Gets or sets a value indicating whether high latency found.
        /// </summary>
        [JsonProperty("highLatency")]
        public bool HighLatency
        {
            get;
            set;
        } = false;

        #endregion Public Properties
    }
}
