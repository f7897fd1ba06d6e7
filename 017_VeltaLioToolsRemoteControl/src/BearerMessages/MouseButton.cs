/*
 * Byte-sized mouse actions mixing buttons with MOVE, DOUBLE and DRAG; values run in sequence and
 * are not bit flags.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Mouse button enum
    /// </summary>
    public enum MouseButton : byte
    {
        NONE = 0,

        MOVE = 1,

        LEFT = 2,

        RIGHT = 3,

        DOUBLE = 4,

        DRAG = 5,

        MIDDLE = 6
    }
}
