using System;
using VeltaLio.Device.Tools;

namespace VeltaLio.Application.Agent.Services.RemoteControl
{
    /// <summary>Provides access to interactions with the attached Keyboard and Mouse.</summary>
    internal class Input : IInput, IDisposable
    {
        /// <inheritdoc />
        public bool IsDisposed { get; private set; }

        /// <inheritdoc />
        public bool GetIsInputEventSecurityEnabled()
        {
            // Input event security is reported as enabled unconditionally; nothing in this class
            // checks any setting before answering.
            return true;
        }

        /// <summary>
        /// Only the clipboard is disposed here; mouse, touch and keyboard are left as they are. The
        /// flag is set first, so it already reads true if the clipboard disposal throws.
        /// </summary>
        void IDisposable.Dispose()
        {
            IsDisposed = true;
            ((IDisposable)Clipboard).Dispose();
        }

        /// <summary>Provides access to interactions with the attached Mouse.</summary>
        public IMouseInput Mouse { get; } = new MouseInput();

        /// <summary>Provides access to interactions with the attached multi touch input device.</summary>
        public ITouchInput Touch { get; } = new TouchInput();

        /// <summary>Provides access to interactions with the attached Keyboard.</summary>
        public IKeyboardInput Keyboard { get; } = new KeyboardInput();

        /// <summary>Provides access to interactions with the clipboard.</summary>
        public IClipboard Clipboard { get; } = new Clipboard();
    }
}
