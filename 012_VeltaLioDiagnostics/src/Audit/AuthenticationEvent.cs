/*
 * Lists authentication audit events as Begin/End or Begin/Finish pairs, one pair per access path.
 */
namespace VeltaLio.Diagnostics.Audit;

[Title("Authentication")]
public enum AuthenticationEvent
{
    /// <summary>
    /// Values are implicit and count from zero in declaration order, so inserting a member shifts
    /// every later value.
    /// </summary>
    PinAuthenticationBegin,
    PinAuthenticationEnd,
    RemoteControlAuthenticationBegin,
    RemoteControlAuthenticationEnd,
    FileManagerAuthenticationBegin,
    FileManagerAuthenticationEnd,
    RemoteShellAuthenticationBegin,
    RemoteShellAuthenticationEnd,
    // Events the agent logs for access codes and service requests.
    EnterAccessCodeBegin,
    EnterAccessCodeFinish,
    ServiceRequestRCBegin,
    ServiceRequestRCFinish,
    ServiceRequestFilesBegin,
    ServiceRequestFilesFinish,
    ServiceRequestGenericBegin,
    ServiceRequestGenericFinish,
}
