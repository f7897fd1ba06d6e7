using VeltaLio.Configuration.SessionInfo;
using System;

namespace VeltaLio.Configuration.SessionInfo
{
    /// <summary>
    /// Data container for Session information.
    /// </summary>
    /// <seealso cref="VeltaLio.Configuration.JsonPersistentDataContainerBase" />
    public class SessionInfoDataContainer : JsonPersistentDataContainerBase
    {
        #region Constants
        public const string KEY_DISPLAYSETTINGS = "displaysettings";
        public const string KEY_CURTAINMODESETTINGS = "curtainmodesettings";
        #endregion
        #region Singleton
        private static SessionInfoDataContainer localSessionInfoDataContainer = null;
        private static object localLockObj = new object();
        /// <summary>
        /// Gets the local.
        /// </summary>
        /// <value>
        /// The local.
        /// </value>
        public static SessionInfoDataContainer Local
        {
            get
            {
                // The lock makes lazy creation and replacement through SetLocalContainer happen
                // one at a time; the returned instance is used outside the lock.
                lock (localLockObj)
                {
                    return localSessionInfoDataContainer ??
                        (localSessionInfoDataContainer = new SessionInfoDataContainer(GetAppDataFolder()));
                }
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionInfoDataContainer"/> class.
        /// </summary>
        /// <param name="rootStoragePath">The root storage path.</param>
        private SessionInfoDataContainer(string rootStoragePath)
            : base(rootStoragePath, dataObj: new Newtonsoft.Json.Linq.JObject())
        {
        }
        /// <summary>
        /// Sets the local container.
        /// </summary>
        /// <param name="rootStoragePath">The root storage path.</param>
        public static void SetLocalContainer(string rootStoragePath)
        {
            lock (localLockObj)
            {
                // Replaces the instance every caller of Local then sees, discarding the previous
                // one without saving it here.
                localSessionInfoDataContainer = CreateContainer(rootStoragePath);
            }
        }

        /// <summary>
        /// Creates the container.
        /// </summary>
        /// <param name="rootStoragePath">The root storage path.</param>
        private static SessionInfoDataContainer CreateContainer(string rootStoragePath)
        {
            return new SessionInfoDataContainer(rootStoragePath);
        }

        /// <summary>
        /// Called when [get file name].
        /// </summary>
        protected override string OnGetFileName()
        {
            return "sessioninfodata.json";
        }

        #endregion
        #region Methods

        /// <summary>
        /// Sets the display settings.
        /// </summary>
        /// <param name="displaySettings">The display settings.</param>
        public void SetDisplaySettings<T>(T displaySettings)
        {
            // Unlike the curtain-mode methods, these operate on this instance rather than on
            // Local.
            SetValue(KEY_DISPLAYSETTINGS, displaySettings);
        }
        /// <summary>
        /// Gets the display settings.
        /// </summary>
        public T GetDisplaySettings<T>()
        {
            return GetValue<T>(KEY_DISPLAYSETTINGS);
        }
        /// <summary>
        /// Sets the current curtain mode.
        /// </summary>
        /// <param name="curtainMode">Current Curtain Mode.</param>
        /// <param name="curtainModeText">Current Curtain Mode Text to be passed by an app running windows which acts as curtain in hybrid device.</param>
        public static void SetCurrentCurtainMode(CurtainModes curtainMode, string curtainModeText)
        {
            // Only three combinations are accepted: None (0), InputDisabled (2), and
            // OverlayEnabled | InputDisabled (3). OverlayEnabled alone (1) and any value with
            // LockDeviceInDR (4) throw.
            if (curtainMode != CurtainModes.None
                && curtainMode != CurtainModes.InputDisabled
                && curtainMode != (CurtainModes.OverlayEnabled | CurtainModes.InputDisabled))
                throw new ArgumentException("Invalid curtain mode", nameof(curtainMode));
            // The mode and text are always written together, so setting a mode also replaces the
            // text, with null stored as given.
            Local.SetValue(KEY_CURTAINMODESETTINGS, new CurtainModeSettings() { CurrentCurtainMode = curtainMode, CurrentCurtainModeText = curtainModeText });
        }

        /// <summary>
        /// Gets the current curtain mode.
        /// </summary>
        /// <returns>Current curtain mode.</returns>
        public static CurtainModes GetCurrentCurtainMode()
        {
            // When nothing has been stored, the result is None.
            return Local.GetDefaultValueIfNotExists<CurtainModeSettings>(KEY_CURTAINMODESETTINGS, new CurtainModeSettings() { CurrentCurtainMode = CurtainModes.None }).CurrentCurtainMode;
        }

        /// <summary>
        /// Gets the current curtain mode text.
        /// </summary>
        /// <returns>Current Curtain Mode Text to be passed by an app running windows which acts as curtain in hybrid device.</returns>
        public static string GetCurrentCurtainModeText()
        {
            // When nothing has been stored, the default object's empty string is returned.
            return Local.GetDefaultValueIfNotExists<CurtainModeSettings>(KEY_CURTAINMODESETTINGS, new CurtainModeSettings() { CurrentCurtainMode = CurtainModes.None }).CurrentCurtainModeText;
        }
        #endregion
    }
}
