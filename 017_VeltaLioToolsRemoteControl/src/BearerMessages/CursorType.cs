/*
 * Cursor shapes numbered implicitly from zero in declaration order, so Pen is 15, and inserting a
 * member shifts every later value.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Defines Cursor type enum.
    /// </summary>
    public enum CursorType
    {
        Unknown,

        AppStarting,

        Arrow,

        Cross,

        Hand,

        Help,

        IBeam,

        No,

        SizeAll,

        SizeNESW,

        SizeNS,

        SizeNWSE,

        SizeWE,

        UpArrow,

        Wait,

        Pen
    }
}
