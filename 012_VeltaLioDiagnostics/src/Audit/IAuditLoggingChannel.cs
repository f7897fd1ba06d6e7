using System;

namespace VeltaLio.Diagnostics.Audit;

/// <summary>
/// Audit Logging Channel
/// </summary>
public interface IAuditLoggingChannel : IDisposable
{
    /// <summary>
    /// Audit channel name
    /// </summary>
    string Name { get; }
    
    /// <summary>
    /// File Full path
    /// </summary>
    string FileFullPath { get; }
    
    /// <summary>
    /// Enable audit logging channel
    /// </summary>
    /// <returns>Return if the audit logging channel is enabled</returns>
    bool Enable();
    
    /// <summary>
    /// Disable audit logging channel
    /// </summary>
    void Disable();
    
    /// <summary>
    /// Returns if the audit logging channel is enabled
    /// </summary>
    /// <returns>true | false</returns>
    bool IsEnabled();
    
    /// <summary>
    /// Print log message to the audit logging channel
    /// </summary>
    /// <param name="message">log message</param>
    void LogMessage(string message);
}
