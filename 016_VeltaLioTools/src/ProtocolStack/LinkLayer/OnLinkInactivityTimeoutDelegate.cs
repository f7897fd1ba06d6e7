/*
 * Declares a callback type for reporting a link inactivity timeout.
 */
namespace VeltaLio.Tools.ProtocolStack.LinkLayer
{
    /// <summary>
    /// Handlers receive the inactivity period as a millisecond count.
    /// </summary>
    public delegate void OnLinkInactivityTimeoutDelegate(long inactivityPeriodInMilliseconds);
}
