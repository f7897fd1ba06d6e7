/*
 * Byte-sized swipe directions; None is zero, the default for an unset field.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Gesture Direction
    /// </summary>
    public enum GestureDirection : byte
    {
        None = 0,

        Left = 1,

        Right = 2,

        Top = 3,

        Bottom = 4
    }
}
