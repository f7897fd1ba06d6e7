using System;

namespace VeltaLio.Utils
{
    /// <summary>
    /// Custom exception handler type, same handler exception for both <see cref="FileHandler"/> and <see cref="FileHelper"/> libraries.
    /// </summary>
    public class FileHandlerExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets file or directory path.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets raised exception instance.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
