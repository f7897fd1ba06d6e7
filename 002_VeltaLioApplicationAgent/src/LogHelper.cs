using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using VeltaLio.Configuration;
using VeltaLio.Device;
using VeltaLio.Diagnostics;
using VeltaLio.Net.Pipes;

namespace VeltaLio.Application.Agent
{
    /// <summary>
    /// The agent's own log ("aplog"): its level, the debug switch the user turns on in the UI, and
    /// the export of the log files for support.
    /// </summary>
    public class LogHelper
    {
        public static LogHelper Instance { get; } = new LogHelper();

        private const string LogChannel = "aplog";

        /// <summary>
        /// Level of the log while debug logging is off.
        /// </summary>
        public LogLevel DefaultLogLevel { get; set; } = LogLevel.Warning;

        /// <summary>
        /// Raised after the debug switch changes, with the new state and the time it was turned on.
        /// </summary>
        public event Action<bool, string> LogStatusUpdated;

        private LogHelper()
        {
        }

        /// <summary>
        /// Applies the stored debug switch to the log, so it survives a restart.
        /// </summary>
        public void Init()
        {
            bool isDebugEnabled = ClientPolicyInformation.IsDebugEnabled;
            Logger.EnableChannel(LogChannel, isDebugEnabled ? LogLevel.Debug : DefaultLogLevel);
            Logger.LogWarning(nameof(LogHelper), nameof(Init), $"IsDebugEnabled: {isDebugEnabled}, DebugLogEnabledTime: {ClientPolicyInformation.DebugLogEnabledTime}, DefaultLogLevel: {DefaultLogLevel}");
        }

        /// <summary>
        /// Stores the debug switch (the time is kept only while it is on), applies it and tells
        /// the listeners.
        /// </summary>
        public void SetLogStatus(bool isDebugEnabled, string debugLogEnabledTime)
        {
            ClientPolicyInformation.IsDebugEnabled = isDebugEnabled;
            ClientPolicyInformation.DebugLogEnabledTime = isDebugEnabled ? debugLogEnabledTime : string.Empty;
            Init();
            LogStatusUpdated?.Invoke(isDebugEnabled, ClientPolicyInformation.DebugLogEnabledTime);
        }

        /// <summary>
        /// Zips the log files written in the last <paramref name="numberOfDays"/> days into a new
        /// file in the logs folder. Returns a StatusResults value and the zip's path (null on
        /// failure).
        /// </summary>
        public (int, string) ExportLogFiles(int numberOfDays)
        {
            try
            {
                var logsFolder = JsonPersistentDataContainerBase.GetAppLogsFolder();
                var since = DateTime.Now.Date.AddDays(1 - Math.Max(numberOfDays, 1));
                var files = Directory.GetFiles(logsFolder, "*.log").Where(f => File.GetLastWriteTime(f) >= since).ToList();
                var zipPath = Path.Combine(logsFolder, $"Logs_{DateTime.Now:yyyyMMdd_HHmmss}.zip");

                using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (var file in files)
                    {
                        // The log may be written to meanwhile, so it is read with sharing.
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (var target = archive.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            source.CopyTo(target);
                        }
                    }
                }

                Logger.LogInformation(nameof(LogHelper), nameof(ExportLogFiles), $"{files.Count} files exported to {zipPath}");
                return (StatusResults.Success, zipPath);
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(LogHelper), nameof(ExportLogFiles), e);
                return (StatusResults.Failure, null);
            }
        }
    }
}
