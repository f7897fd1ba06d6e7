using System;

namespace VeltaLio.Application.Agent.Services.RemoteControl
{
    /// <summary>
    /// Input that only the system can inject. Ctrl+Alt+Del (the secure attention sequence) cannot
    /// be sent from a user's process, so it is raised as SasEvent for the agent to pass on to its
    /// service.
    /// </summary>
    public static class WindowsInput
    {
        public static event EventHandler SasEvent;

        internal static void RaiseSasEvent()
        {
            SasEvent?.Invoke(null, EventArgs.Empty);
        }
    }
}
