namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Criteria used to select applications.
    /// </summary>
    public enum AppCriteria : byte
    {
        /// <summary>
        /// Zero selects no criterion; every other value names a single criterion, not a
        /// combination.
        /// </summary>
        None = 0,

        CPUUsage = 1,

        BatteryUsage = 2,

        DataUsage = 3,

        MemoryUsage = 4,

        RecentCrash = 5,

        RecentInstall = 6,

        Background = 7
    }
}
