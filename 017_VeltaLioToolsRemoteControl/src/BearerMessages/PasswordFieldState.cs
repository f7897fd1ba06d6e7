namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Password field state.
    /// </summary>
    public enum PasswordFieldState
    {
        /// <summary>
        /// Password field is selected.
        /// </summary>
        SELECTED = 0,

        /// <summary>
        /// Password field is unselected.
        /// </summary>
        UNSELECTED = 1
    }
}
