using System;

namespace VeltaLio.Diagnostics;

/// <summary>
/// Logging channel interface
/// </summary>
public interface ILoggingChannel:IDisposable
{
    /// <summary>
    /// Channel display name
    /// </summary>
    string Name { get; }
    /// <summary>
    /// Logger file folder Path
    /// </summary>
    string FolderPath { get; }
    /// <summary>
    /// Enable the logging channel
    /// </summary>
    /// <param name="level">level</param>
    /// <returns>If channel is enabled</returns>
    bool Enable(LogLevel level);
    /// <summary>
    /// Disable the logging channel
    /// </summary>
    void Disable();
    /// <summary>
    /// Check if the channel has any target enabled
    /// </summary>
    /// <param name="level">level</param>
    /// <returns>If the channel is enabled</returns>
    bool IsEnabled(LogLevel level);
    /// <summary>
    /// Write log message
    /// </summary>
    /// <param name="message">message text</param>
    /// <param name="level">warning level</param>
    void LogMessage(string message, LogLevel level);
}

/// <summary>
/// Members are declared from least to most severe, so their underlying values rise with severity;
/// inserting or reordering members changes those values.
/// </summary>
public enum LogLevel
{
    /// <summary>
    /// Verbose is the first member, so it is the value of default(LogLevel) and of any unset
    /// LogLevel field.
    /// </summary>
    Verbose,
    Information,
    Warning,
    Error,
    Critical,
    // Names callers use for the levels above.
    Debug = Verbose,
    Info = Information,
    Minimal = Warning,
    ERROR = Error,
    EXCEPTION = Critical,
}
