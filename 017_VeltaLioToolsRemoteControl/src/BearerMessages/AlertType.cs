namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Alert type defination
    /// </summary>
    public enum AlertType : byte
    {
        /// <summary>
        /// Backed by byte, so every alert type must fit in 0 to 255; the numbers are wire codes and
        /// must not be renumbered.
        /// </summary>
        None = 0,

        TERMS_AND_CONDITION_VERSION = 5, // No matter accepted or rejected all the version will be send

        DRAW_OVER_APPS = 6, // Android Client may not be able to send this message

        START_NOW = 7, // User accepted share screen

        STUB_INSTALL = 8,

        APP_FOREGROUND = 11, // App launched in the foreground

        APP_BACKGROUND = 12, // App launched in the background

        COBROWSER_IN = 13, // Navigated to the webpage in the webview

        COBROWSER_OUT = 14, // User navigated out of the webview

        COBROWSER_PAUSE = 15, // tell client or agent to hide the webview because session got disconnected. App went in idle state

        COBROWSER_RESUME = 16, // app active and session got resumed

        RECORDING = 17, // Agent started the recording

        NOT_RECORDING = 18, // Agent stopped the recording

        SNAPSHOT_CAPTURED = 19, // Agent snapshot captured

        /// <summary>
        /// Gaps in the numbering are deliberate and unused; new members need unused values so older
        /// peers do not misread them.
        /// </summary>
        DISPLAY_CAPTURE_ALERT = 40, // To alert Agents about device capturing issues

        NETWORK_BANDWIDTH_SUB_OPTIMAL = 42, // To alert Agents about bandwidth issues

        CURTAIN_MODE_DISABLED = 43, // Curtain mode disabled reason, e.g reconnect

        CURRENT_CURTAIN_MODE = 44, // Curtain mode, current status

        MacDisableFirewallVaultAdvice = 45, // macOS disk encryption is on

        MacEnableFirewallVaultAdvice = 46, // macOS disk encryption is off

        MacSecurityPermissionForInputInjection = 47, // The device does not allow input injection

        Storyboard = 100
    }
}
