namespace VeltaLio.Auth
{
    using System;

    /// <summary>
    /// Generate Client Secret Event Arguments.
    /// </summary>
    public class GenerateClientSecretEventArgs : EventArgs
    {
        /// <summary>
        /// Construct an instance of <see cref="GenerateClientSecretEventArgs"/> with the specified
        /// session handle parameters.
        /// </summary>
        /// <param name="handle">Session Handle.</param>
        /// <param name="moduleId">Module Id.</param>
        public GenerateClientSecretEventArgs(string handle, ushort moduleId)
        {
            // Both values are stored as given; nothing here rejects a null or empty handle.
            this.SessionHandle = handle;
            this.ModuleId = moduleId;
        }

        /// <summary>
        /// Gets Session Handle.
        /// </summary>
        public string SessionHandle { get; }

        /// <summary>
        /// Gets Module Id.
        /// </summary>
        public ushort ModuleId { get; }
    }
}
