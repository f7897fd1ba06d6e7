using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VeltaLio.Diagnostics.Audit;

/// <summary>
/// Writes audit events to files in the audit folder and hands each one to the listeners.
/// </summary>
public static class EventLogger
{
    /// <summary>
    /// Name of the channel that takes events while no other channel is open.
    /// </summary>
    public const string DefaultChannelName = "audit";

    private static readonly Dictionary<string, IAuditLoggingChannel> channels = new();

    public static string AuditFilesPath { get; private set; } = Path.GetTempPath();

    public static event Action<EventRecord> EventRecordListener;

    public static void SetAuditFilesPath(string path) => AuditFilesPath = path;

    /// <summary>
    /// True when a handler of that method name listens for records.
    /// </summary>
    public static bool IsEventSubscribed(string handlerName) =>
        EventRecordListener?.GetInvocationList().Any(d => d.Method.Name == handlerName) ?? false;

    /// <summary>
    /// The channel writing to the file of that name in the audit folder, opened on first use.
    /// </summary>
    public static IAuditLoggingChannel GetChannel(string name)
    {
        lock (channels)
        {
            if (!channels.TryGetValue(name, out var channel))
            {
                channel = new AuditFileChannel(name, Path.Combine(AuditFilesPath, name));
                channels[name] = channel;
            }
            return channel;
        }
    }

    /// <summary>
    /// Closes the channel of that name, and deletes its file when asked.
    /// </summary>
    public static void RemoveChannel(string name, bool deleteFile)
    {
        IAuditLoggingChannel channel;
        lock (channels)
        {
            if (!channels.TryGetValue(name, out channel))
            {
                return;
            }
            channels.Remove(name);
        }
        channel.Dispose();
        if (deleteFile && File.Exists(channel.FileFullPath))
        {
            File.Delete(channel.FileFullPath);
        }
    }

    /// <summary>
    /// The lines of an audit file, by name in the audit folder or by full path.
    /// </summary>
    public static IEnumerable<string> ReadFileContent(string filename)
    {
        var path = Path.IsPathRooted(filename) ? filename : Path.Combine(AuditFilesPath, filename);
        return File.Exists(path) ? File.ReadAllLines(path) : Enumerable.Empty<string>();
    }

    /// <summary>
    /// Writes the record to every open channel and hands it to the listeners.
    /// </summary>
    public static void Log(EventRecord record)
    {
        IAuditLoggingChannel[] targets;
        lock (channels)
        {
            targets = channels.Values.ToArray();
        }
        if (targets.Length == 0)
        {
            targets = new[] { GetChannel(DefaultChannelName) };
        }
        foreach (var channel in targets.Where(c => c.IsEnabled()))
        {
            channel.LogMessage(record.ToString());
        }
        EventRecordListener?.Invoke(record);
    }

    private sealed class AuditFileChannel : IAuditLoggingChannel
    {
        private bool enabled = true;

        public AuditFileChannel(string name, string path)
        {
            Name = name;
            FileFullPath = path;
        }

        public string Name { get; }

        public string FileFullPath { get; }

        public bool Enable() => enabled = true;

        public void Disable() => enabled = false;

        public bool IsEnabled() => enabled;

        public void LogMessage(string message)
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FileFullPath));
                File.AppendAllText(FileFullPath, message + Environment.NewLine);
            }
        }

        public void Dispose() => Disable();
    }
}
