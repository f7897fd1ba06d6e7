using System;
using System.Collections.Generic;
using System.Linq;

namespace VeltaLio.Diagnostics;

/// <summary>
/// Static logger: every line goes to each channel enabled for its level.
/// </summary>
public static class Logger
{
    private static readonly List<ILoggingChannel> channels = new();

    /// <summary>
    /// True in debug builds.
    /// </summary>
    public static bool IsDebug =>
#if DEBUG
        true;
#else
        false;
#endif

    public static void AddChannel(ILoggingChannel channel)
    {
        lock (channels)
        {
            channels.RemoveAll(c => c.Name == channel.Name);
            channels.Add(channel);
        }
    }

    public static bool EnableChannel(string name, LogLevel level)
    {
        lock (channels)
        {
            return channels.FirstOrDefault(c => c.Name == name)?.Enable(level) ?? false;
        }
    }

    /// <summary>
    /// Logs a message; the category ("DEBUG", "ERROR", "EXCEPTION", "CRITICAL", or none) gives its level.
    /// </summary>
    public static void Log(string message, string category = null)
    {
        var level = category?.ToUpperInvariant() switch
        {
            "DEBUG" or "VERBOSE" => LogLevel.Verbose,
            "WARNING" => LogLevel.Warning,
            "ERROR" or "EXCEPTION" => LogLevel.Error,
            "CRITICAL" => LogLevel.Critical,
            _ => LogLevel.Information
        };
        Log(message, level);
    }

    public static void Log(string message, LogLevel level)
    {
        ILoggingChannel[] targets;
        lock (channels)
        {
            targets = channels.ToArray();
        }
        foreach (var channel in targets)
        {
            if (channel.IsEnabled(level))
            {
                channel.LogMessage(message, level);
            }
        }
    }

    private static void Log(LogLevel level, string source, string methodName, string message) =>
        Log($"[{source}.{methodName}] {message}", level);

    public static void LogVerbose(string source, string methodName, string message) => Log(LogLevel.Verbose, source, methodName, message);
    public static void LogInformation(string source, string methodName, string message) => Log(LogLevel.Information, source, methodName, message);
    public static void LogWarning(string source, string methodName, string message) => Log(LogLevel.Warning, source, methodName, message);
    public static void LogError(string source, string methodName, string message) => Log(LogLevel.Error, source, methodName, message);
    public static void LogError(string source, string methodName, Exception exception) => Log(LogLevel.Error, source, methodName, exception?.ToString());
    public static void LogCritical(string source, string methodName, string message) => Log(LogLevel.Critical, source, methodName, message);
    public static void LogCritical(string source, string methodName, Exception exception) => Log(LogLevel.Critical, source, methodName, exception?.ToString());

    /// <summary>
    /// Logs a critical message when the condition fails.
    /// </summary>
    public static void LogCritical(bool condition, string source, string methodName, string message)
    {
        if (!condition)
        {
            LogCritical(source, methodName, message);
        }
    }

    public static void LogEnter(string source, string methodName) => Log(LogLevel.Verbose, source, methodName, "Enter");
    public static void LogExit(string source, string methodName) => Log(LogLevel.Verbose, source, methodName, "Exit");
}
