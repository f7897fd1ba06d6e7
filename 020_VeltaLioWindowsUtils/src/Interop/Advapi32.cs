using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// advapi32.dll functions: tokens.
    /// </summary>
    public static partial class Advapi32
    {
        public enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1,
        }

        /// <summary>
        /// With a null or short buffer, sets returnLength to the size needed and returns false.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);
    }
}
