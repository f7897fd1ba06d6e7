using Newtonsoft.Json;

namespace VeltaLio.Configuration.SessionInfo
{
    /// <summary>
    /// The display settings.
    /// </summary>
    public class DisplaySettings
    {
        #region Constants
        /// <summary>
        /// These constants are the JSON property names on disk; changing one makes previously saved
        /// values read back as defaults.
        /// </summary>
        private const string KEY_ANIMATION_ENABLED = "animation_enabled";
        private const string KEY_WINDOW_CONTENT_ENABLED = "window_content_enabled";
        private const string KEY_WALLPAPER_ENABLED = "wallpaper_enabled";
        private const string KEY_WALLPAPER_PATH = "wallpaper_path";
        private const string KEY_DISPLAY_RESOLUTION = "display_resolution";
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether this instance is animation enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is animation enabled; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty(KEY_ANIMATION_ENABLED)]
        public bool IsAnimationEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is window content enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is window content enabled; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty(KEY_WINDOW_CONTENT_ENABLED)]
        public bool IsWindowContentEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is wallpaper enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is wallpaper enabled; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty(KEY_WALLPAPER_ENABLED)]
        public bool IsWallpaperEnabled { get; set; }
        /// <summary>
        /// Gets or sets the wallpaper path.
        /// </summary>
        /// <value>
        /// The wallpaper path.
        /// </value>
        [JsonProperty(KEY_WALLPAPER_PATH)]
        public string WallpaperPath { get; set; }
        /// <summary>
        /// Gets or sets the display resolution.
        /// </summary>
        /// <value>
        /// The display resolution.
        /// </value>
        [JsonProperty(KEY_DISPLAY_RESOLUTION)]
        public string DisplayResolution { get; set; }
    }
}
