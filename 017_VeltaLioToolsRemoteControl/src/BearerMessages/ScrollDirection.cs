namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Scroll direction enum
    /// </summary>
    public enum ScrollDirection : byte
    {
        /// <summary>
        /// Up is zero, so an unset direction reads as Up.
        /// </summary>
        Up = 0,

        Down = 1,

        Left = 2,

        Right = 3
    }
}
