namespace VeltaLio.Net.Pipes
{
    /// <summary>
    /// Result of an IPC action, sent as the data of a reply or of a push.
    /// </summary>
    public class ActionStatus
    {
        /// <summary>
        /// One of the StatusResults values, or an action's own code.
        /// </summary>
        public int Status { get; set; }
    }

    /// <summary>
    /// Status codes of ActionStatus: -1 means everything is fine, lower values are failures.
    /// </summary>
    public static class StatusResults
    {
        public const int Success = -1;
        public const int Failure = -2;
    }
}
