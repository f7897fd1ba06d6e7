namespace VeltaLio.Utils
{
    /// <summary>
    /// Manages native libraries.
    /// </summary>
    public static class NativeLibraryManager
    {
        private static INativeLibraryApi nativeLibraryApi;

        // Added lock for thread safety
        private static object apiChangeLock;

        /// <summary>
        /// Defaults to the platform API so Api is never null unless UseApi is given null.
        /// </summary>
        static NativeLibraryManager()
        {
            apiChangeLock = new object();
            nativeLibraryApi = new DefaultNativeLibraryApi();
        }

        /// <summary>
        /// Gets <see cref="INativeLibraryApi"/> instance.
        /// </summary>
        public static INativeLibraryApi Api
        {
            get
            {
                lock (apiChangeLock)
                {
                    return nativeLibraryApi;
                }
            }
        }

        /// <summary>
        /// Sets the <see cref="INativeLibraryApi"/> instance to use.
        /// </summary>
        public static void UseApi(INativeLibraryApi api)
        {
            lock (apiChangeLock)
            {
                nativeLibraryApi = api;
            }
        }
    }
}
