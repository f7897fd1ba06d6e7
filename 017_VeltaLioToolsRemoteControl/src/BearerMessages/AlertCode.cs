/*
 * Byte-sized alert outcome codes; no member has the value 3.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Alert code
    /// </summary>
    public enum AlertCode : byte
    {
        ACCEPTED = 1,

        REJECTED = 2,

        REQUESTED = 4,

        ERROR = 5,

        CLEAR_ERROR = 6
    }
}
