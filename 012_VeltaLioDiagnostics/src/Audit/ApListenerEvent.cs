namespace VeltaLio.Diagnostics.Audit;

/// <summary>
/// Listen Platform events
/// </summary>
[Title("ApListener")]
public enum ApListenerEvent
{
    /// <summary>
    /// VeltaLio enrollment event
    /// </summary>
    Enrollment,
    
    /// <summary>
    /// Remote control session handle event
    /// </summary>
    SessionHandle,
    
    /// <summary>
    /// Hosting remote endpoints
    /// </summary>
    Host,
    
    /// <summary>
    /// Connecting to remote endpoints
    /// </summary>
    Participant,

    /// <summary>
    /// A support session started
    /// </summary>
    SessionStart,

    /// <summary>
    /// Information within a support session
    /// </summary>
    SessionInformative
}
