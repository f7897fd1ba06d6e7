using System;
using System.Reflection;

namespace VeltaLio.Diagnostics.Audit;

public static class Extensions
{
    /// <summary>
    /// Logs an audit event of the enum's module and returns the text written.
    /// </summary>
    public static string LogEvent(this Enum auditEvent, string description)
    {
        var record = new EventRecord
        {
            timeStamp = DateTime.Now,
            moduleName = auditEvent.GetType().GetCustomAttribute<TitleAttribute>()?.Title ?? auditEvent.GetType().Name,
            eventName = auditEvent.ToString(),
            description = description
        };
        EventLogger.Log(record);
        return record.ToString();
    }
}
