namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Access control list exception types.
    /// </summary>
    public enum AclExceptionTypeEnum
    {
        /// <summary>
        /// Explicit values fix the numeric form these members take in messages.
        /// </summary>
        NONE = 0,
        DISPLAY = 1,
        TOUCH = 2,
        KEY_PRESS = 3
    }
}
