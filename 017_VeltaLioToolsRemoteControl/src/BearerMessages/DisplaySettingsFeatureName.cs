namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// DisplaySettings Feature name 
    /// </summary>
    public static class DisplaySettingsFeatureName
    {
        /// <summary>
        /// Animation effect of transition while switching between apps or while device is unlocked.
        /// </summary>
        public const string SystemAnimation = "ANIMATION";

        /// <summary>
        /// decoration view of the applications that appear on screen
        /// </summary>
        public const string WindowContent = "WINDOW_CONTENT";

        /// <summary>
        /// background image of the home screen
        /// </summary>
        public const string Wallpaper = "WALLPAPER";

        /// <summary>
        /// actual size of the stuff that ends up on the display
        /// </summary>
        public const string ScaleFactor = "SCALEFACTOR";

        /// <summary>
        /// Toggle between full color display and grayscale
        /// </summary>
        public const string GrayScale = "GRAYSCALE";
    }
}
