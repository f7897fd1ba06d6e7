namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// ACL exception type.
    /// </summary>
    public enum AclExceptionType
    {
        /// <summary>
        /// Zero marks no exception, which is also the default of an unset field.
        /// </summary>
        NONE = 0,

        DISPLAY = 1,

        TOUCH = 2,

        KEY_PRESS = 3
    }
}
