namespace VeltaLio.Net
{
    /// <summary>
    /// Log categories for Logger.Log(message, category).
    /// </summary>
    public static class LogKeyword
    {
        public const string ERROR = "ERROR";
    }
}
