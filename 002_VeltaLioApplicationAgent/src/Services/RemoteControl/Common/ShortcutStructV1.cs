using System;

namespace VeltaLio.Application.Agent.Services.RemoteControl.Common
{
    /// <summary>
    /// Provides support for Version 1 shortcuts.
    /// </summary>
    public class ShortcutStructV1
    {
        /// <summary>
        /// The path.
        /// </summary>
        public string path = "";

        /// <summary>
        /// The arguments.
        /// </summary>
        public string args = "";
    }
}
