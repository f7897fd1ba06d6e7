/*
 * Byte-sized outcome codes for an uninstall request, with None as zero.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public enum UninstallationResponseCode : byte
    {
        None = 0,

        Success = 1,

        PermissionDenied = 2,

        Failed = 3
    }
}
