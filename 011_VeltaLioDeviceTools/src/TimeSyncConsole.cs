namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// The device clock against the console's, from the four timestamps (Unix milliseconds) of a
    /// time sync exchange the device started, worked out as NTP does.
    /// </summary>
    public static class TimeSyncConsole
    {
        /// <summary>
        /// Console clock minus device clock, in milliseconds.
        /// </summary>
        public static long ClockOffsetMilliseconds { get; private set; }

        /// <summary>
        /// Time on the network both ways, without the console's own processing time.
        /// </summary>
        public static long RoundTripDelayMilliseconds { get; private set; }

        /// <param name="originate">When the device sent the request (device clock).</param>
        /// <param name="receive">When the console received it (console clock).</param>
        /// <param name="transmit">When the console sent the response (console clock).</param>
        /// <param name="arrival">When the response arrived (device clock).</param>
        public static void SetTimestamps(long originate, long receive, long transmit, long arrival)
        {
            ClockOffsetMilliseconds = ((receive - originate) + (transmit - arrival)) / 2;
            RoundTripDelayMilliseconds = (arrival - originate) - (transmit - receive);
        }
    }
}
