namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Represents toolbar visibility options.
    /// </summary>
    public enum ToolbarVisibility : byte
    {
        /// <summary>
        /// Toolbar is collapsed. This will hide the main toolbar.
        /// </summary>
        Collapsed = 0,

        /// <summary>
        /// Toolbar is visible.
        /// </summary>
        Visible = 1
    }
}
