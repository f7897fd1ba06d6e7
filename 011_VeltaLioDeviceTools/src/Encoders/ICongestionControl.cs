namespace VeltaLio.Device.Tools.Encoders
{
    /// <summary>
    /// Adapts encoder settings to measured network and device conditions; the recommended bitrate
    /// should stay between the given minimum and maximum.
    /// </summary>
    public interface ICongestionControl
    {
        /// <summary>
        /// Recommended bitrate based or measured network bandwidth.
        /// </summary>
        /// <param name="currentBitrateBps">Current bitrate in bits per second.</param>
        /// <param name="minBitrateBps">Minimum bitrate supposeted by device's encoder.</param>
        /// <param name="maxBitrateBps">Maximum bitrate supposeted by device's encoder.</param>
        /// <returns>Recommended bitrate.</returns>
        double RecommendedBitrateBpsAdjustment(double currentBitrateBps, double minBitrateBps, double maxBitrateBps);

        /// <summary>
        /// Frame interval, as the reciprocal is framerate, adjustment based on device computer power.
        /// </summary>
        /// <param name="currentFrameIntervalMs"></param>
        /// <returns></returns>
        double RecommendedFrameIntervalMs(double currentFrameIntervalMs);
    }
}
