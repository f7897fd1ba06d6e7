using System;

namespace VeltaLio.Diagnostics.Audit;

/// <summary>
/// One audit event.
/// </summary>
public class EventRecord
{
    public DateTime timeStamp { get; set; }

    /// <summary>
    /// The Title of the event's enum ("FileManager", "RemoteShell", …).
    /// </summary>
    public string moduleName { get; set; }

    public string eventName { get; set; }

    public string description { get; set; }

    public override string ToString() => $"{timeStamp:yyyy-MM-dd HH:mm:ss} {moduleName} {eventName}: {description}";
}
