using System;

namespace VeltaLio.Utils
{
    /// <summary>
    /// Interface for calling native Windows library functions.
    /// Used for LoadLibrary, GetProcAddress, and FreeLibrary
    /// </summary>
    public interface INativeLibraryApi
    {
        /// <summary>
        /// Implementations return the module handle used by GetProcAddress. Each handle should be
        /// released with FreeLibrary.
        /// </summary>
        IntPtr LoadLibrary(string libToLoad);
        IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        void FreeLibrary(IntPtr hModule);
    }
}
