namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// Defines the orientation of displays.
    /// </summary>
    public enum DisplayOrientation
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is not a named orientation.
        /// </summary>
        Landscape = 1,
        Portrait = 2
    }

    /// <summary>
    /// Reports the native orientation and the screen size as signed integers, unlike the unsigned
    /// sizes in DisplayResolution.
    /// </summary>
    public interface IDisplayInformation
    {
        /// <summary>
        /// Gets a value that indicates the default native orientation setting for displays.
        /// </summary>
        /// <value>Either Landscape or Portrait</value>
        DisplayOrientation NativeOrientation { get; }

        /// <summary>
        /// Gets the screen width.
        /// </summary>
        /// <value>The screen width.</value>
        int ScreenWidth { get; }

        /// <summary>
        /// Gets the screen height
        /// </summary>
        /// <value>The screen height</value>
        int ScreenHeight { get; }
    }
}
