/*
 * Marks the start and end of a remote shell command run.
 */
namespace VeltaLio.Diagnostics.Audit;

[Title("RemoteShell")]
public enum RemoteShellEvent
{
    CommandExecBegin,
    CommandExecEnd
}
