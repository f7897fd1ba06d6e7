using System;
using System.IO;

namespace VeltaLio.Diagnostics;

/// <summary>
/// Writes log lines to a dated text file "&lt;prefix&gt;-yyyyMMdd.log" in a folder.
/// </summary>
public class TextFileLoggingChannel : ILoggingChannel
{
    private readonly object sync = new();
    private LogLevel level;
    private bool enabled = true;

    public TextFileLoggingChannel(string prefix, string folder, LogLevel level)
    {
        Name = prefix;
        FolderPath = folder;
        this.level = level;
    }

    public string Name { get; }

    public string FolderPath { get; }

    /// <summary>
    /// The file of today's lines.
    /// </summary>
    public string FilePath => Path.Combine(FolderPath, $"{Name}-{DateTime.Now:yyyyMMdd}.log");

    public bool Enable(LogLevel level)
    {
        this.level = level;
        enabled = true;
        return true;
    }

    public void Disable() => enabled = false;

    public bool IsEnabled(LogLevel level) => enabled && level >= this.level;

    public void LogMessage(string message, LogLevel level)
    {
        lock (sync)
        {
            try
            {
                Directory.CreateDirectory(FolderPath);
                File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
            catch (IOException)
            {
                // A log line that cannot be written is dropped.
            }
        }
    }

    public void Dispose() => Disable();
}
