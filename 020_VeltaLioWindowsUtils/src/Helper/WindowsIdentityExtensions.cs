using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using VeltaLio.Windows.Utils.Interop;

namespace VeltaLio.Windows.Utils.Helper
{
    public static class WindowsIdentityExtensions
    {
        /// <summary>
        /// The SID of the user logged on to the console session. SYSTEM has no user session of its
        /// own, so for SYSTEM the session's user token is used; any other identity is that user.
        /// Returns null when no user is logged on or the token cannot be read.
        /// </summary>
        public static SecurityIdentifier GetLoggedOnUserSid(this WindowsIdentity identity)
        {
            var userToken = IntPtr.Zero;
            try
            {
                var token = identity.Token;
                if (identity.IsSystem)
                {
                    if (!WtsApi32.WTSQueryUserToken(Kernel32.WTSGetActiveConsoleSessionId(), out userToken))
                    {
                        return null;
                    }
                    token = userToken;
                }

                // The first call only asks for the size of the TOKEN_USER structure.
                Advapi32.GetTokenInformation(token, Advapi32.TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero, 0, out var length);
                if (length <= 0)
                {
                    return null;
                }

                var tokenUser = Marshal.AllocHGlobal(length);
                try
                {
                    if (!Advapi32.GetTokenInformation(token, Advapi32.TOKEN_INFORMATION_CLASS.TokenUser, tokenUser, length, out length))
                    {
                        return null;
                    }

                    // TOKEN_USER starts with the pointer to the SID.
                    return new SecurityIdentifier(Marshal.ReadIntPtr(tokenUser));
                }
                finally
                {
                    Marshal.FreeHGlobal(tokenUser);
                }
            }
            finally
            {
                if (userToken != IntPtr.Zero)
                {
                    Kernel32.CloseHandle(userToken);
                }
            }
        }
    }
}
