using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using VeltaLio.Net.Pipes;

namespace VeltaLio.Windows.Net.Pipes
{
    /// <summary>
    /// The agent's JSON pipe server on Windows. Besides LocalSystem and the administrators, the
    /// pipe admits authenticated users (the Windows service, another agent instance) and/or
    /// interactive users (the user interface). Who may talk on a connection is then decided by
    /// the caller with WindowsPipeAuthentication.
    /// </summary>
    public class WindowsPipeServer : JPipeServer
    {
        private readonly bool allowAuthenticatedUsers;
        private readonly bool allowInteractiveUsers;

        public WindowsPipeServer(bool allowAuthenticatedUsers, bool allowInteractiveUsers)
        {
            this.allowAuthenticatedUsers = allowAuthenticatedUsers;
            this.allowInteractiveUsers = allowInteractiveUsers;
        }

        protected override NamedPipeServerStream CreatePipeServerStream()
        {
            // Pipe ACLs exist on Windows only; elsewhere the pipe is a socket whose mode PipeServer sets.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return base.CreatePipeServerStream();
            }

            var security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
            if (allowAuthenticatedUsers)
            {
                security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            }

            if (allowInteractiveUsers)
            {
                security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.InteractiveSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            }

            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, security);
        }
    }
}
