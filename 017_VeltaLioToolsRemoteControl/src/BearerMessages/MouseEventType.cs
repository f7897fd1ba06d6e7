namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Mouse event type enumeration used in mouse operation.
    /// </summary>
    public enum MouseEventType
    {
        /// <summary>
        /// Bit flags; several can be set at once.
        /// </summary>
        None = 0,

        Move = 0x00000001,

        LeftDown = 0x00000002,

        LeftUp = 0x00000004,

        RightDown = 0x00000008,

        RightUp = 0x00000010,

        MiddleDown = 0x00000020,

        MiddleUp = 0x00000040,

        Wheel = 0x00000080, // Defines a wheel for Windows

        HWheel = 0x00000100, // Defines a horizontal wheel for Windows

        /// <summary>
        /// Equals 0x03, so a Drag value also tests true for both Move and LeftDown.
        /// </summary>
        Drag = LeftDown | Move // New member added for implementing drag in Linux.
    }
}
