namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// Debug-log state and log export, exchanged by "view.getlogstatus", "view.setlogstatus" and
    /// "view.exportlogfiles".
    /// </summary>
    public class LogStatus
    {
        public bool IsDebugEnabled { get; set; }
        public string DebugLogEnabledTime { get; set; }
        /// <summary>
        /// How many days of logs an export takes.
        /// </summary>
        public int NumberOfDays { get; set; }
        /// <summary>
        /// A StatusResults value for the export.
        /// </summary>
        public int Status { get; set; }
        public string DownloadFilePath { get; set; }
    }

    /// <summary>
    /// Data of "view.ui.getlogsfolder"; LogType 1 is the audit log.
    /// </summary>
    public class GetLogsFolder
    {
        public int LogType { get; set; }
        public string FolderPath { get; set; }
    }

    /// <summary>
    /// Data of "view.ui.getlogfile"; LogType 1 is the audit log.
    /// </summary>
    public class GetLogFile
    {
        public int LogType { get; set; }
        public string FilePath { get; set; }
    }
}
