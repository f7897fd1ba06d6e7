using VeltaLio.Configuration.SessionInfo;
using Newtonsoft.Json;

namespace VeltaLio.Configuration.SessionInfo
{
    /// <summary>
    /// Curtain mode settings
    /// </summary>
    public class CurtainModeSettings
    {
        #region Constants
        /// <summary>
        /// These names are the JSON property names in the stored file, so renaming them orphans
        /// values already saved.
        /// </summary>
        private const string KEY_CURRENT_CURTAIN_MODE = "current_curtain_mode";
        private const string KEY_CURRENT_CURTAIN_MODE_TEXT = "current_curtain_mode_text";
        #endregion

        /// <summary>
        /// Gets or sets the current curtain mode.
        /// </summary>
        /// <value>
        /// The current curtain mode.
        /// </value>
        [JsonProperty(KEY_CURRENT_CURTAIN_MODE)]
        public CurtainModes CurrentCurtainMode { get; set; }

        /// <summary>
        /// The device specific text, that needs to be shown along with Curtain.
        /// </summary>
        /// <value>
        /// The current curtain mode text.
        /// </value>
        [JsonProperty(KEY_CURRENT_CURTAIN_MODE_TEXT)]
        public string CurrentCurtainModeText { get; set; } = string.Empty;
    }
}
