namespace VeltaLio.Application.Communication.Interfaces.Types.Enum
{
    /// <summary>
    /// Outcome of an enrolment, unenrolment or status message that DeviceStateModel keeps. No
    /// value is named by the client yet; an unset status is 0.
    /// </summary>
    public enum StatusType
    {
    }
}
