using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Windows.Utils.Interop
{
    [Flags]
    public enum ActivateOptions
    {
        None = 0x0,
        DesignMode = 0x1,
        NoErrorUI = 0x2,
        NoSplashScreen = 0x4,
    }

    /// <summary>
    /// Starts a packaged application by its application user model id ("family name!app id").
    /// </summary>
    [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IApplicationActivationManager
    {
        /// <summary>
        /// Returns an HRESULT; processId is the started process.
        /// </summary>
        [PreserveSig]
        int ActivateApplication([MarshalAs(UnmanagedType.LPWStr)] string appUserModelId, [MarshalAs(UnmanagedType.LPWStr)] string arguments, ActivateOptions options, out uint processId);
    }

    /// <summary>
    /// The COM class that implements IApplicationActivationManager.
    /// </summary>
    [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    public class ApplicationActivationManager
    {
    }
}
