namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// This enum represents all possible orientation states.
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Values are degrees, so the number can be used directly as a rotation angle.
        /// </summary>
        NotRotated = 0,

        Rotated90Degrees = 90,

        Rotated180Degrees = 180,

        Rotated270Degrees = 270
    }
}
