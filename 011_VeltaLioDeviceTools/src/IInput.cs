using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using System;
using System.Collections.Generic;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Represents a mouse.
    /// </summary>
    public interface IMouseInput
    {
        /// <summary>
        /// Gets if the implementation provides mouse support.
        /// </summary>
        bool Supported { get; }

        /// <summary>
        /// Raises a mouse event.
        /// </summary>
        /// <param name="x">The X, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="y">The Y, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="mouse">Mouse options.</param>
        /// <param name="data">Amount the wheel has moved.</param>
        /// <param name="timeOffset">The time stamp for the event, in timer units. This parameter can be ignored.</param>
        Result Event(int x, int y, MouseOptions mouse, int data, uint timeOffset);
    }

    /// <summary>
    /// Represents the a touch display.
    /// </summary>
    public interface ITouchInput
    {
        /// <summary>
        /// Gets if the implementation provides touch screen support.
        /// </summary>
        bool Supported { get; }

        /// <summary>
        /// Raises a tap event.
        /// </summary>
        /// <param name="x">The X, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="y">The Y, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="radius">Tap radius in pixels.</param>
        Result Tap(int x, int y, int radius);

        /// <summary>
        /// Raises a hold event.
        /// </summary>
        /// <param name="x">The X, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="y">The Y, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="radius">Hold radius in pixels.</param>
        Result Hold(int x, int y, int radius);

        /// <summary>
        /// Raises a swipe event.
        /// </summary>
        /// <param name="x1">Start point X, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="y1">Start point Y, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="x2">End point X, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="y2">End point Y, in absolute 16-bit coordinates, to move the mouse. The upper left corner of the display area is 0x0000,0x0000 and the lower right is 0xffff,0xffff.</param>
        /// <param name="radius">Swipe radius in pixels.</param>
        /// <param name="acceleration">Swipe acceleration.</param>
        Result Swipe(int x1, int y1, int x2, int y2, int radius, ushort acceleration);
    }

    /// <summary>
    /// Represents keyboard driver.
    /// </summary>
    public interface IKeyboardInput
    {
        /// <summary>
        /// Gets if the implementation provides keyboard support.
        /// </summary>
        bool Supported { get; }

        /// <summary>
        /// Transmits text as Unicode clicks keyboard between the computer and device.
        /// </summary>
        Result Text(string unicode);

        /// <summary>
        /// Initializes the keyboard.
        /// </summary>
        /// <param name="keyCodeMap">Keyboard mappings.</param>
        Result SetKeyCodes(KeyCodeMapping keyCodeMap);

        /// <summary>
        /// Transmits keyboard clicks as multipled Hardkey and SoftKey packets between the computer and device.
        /// </summary>
        /// <param name="deviceId">Device ID like 0, 1, 2, etc.</param>
        /// <param name="keys">Keyboard clicks.</param>
        Result Keys(int deviceId, IEnumerable<KeyEvent> keys);

        /// <summary>
        /// Get the keys for changing keyboard layout specified in layout code
        /// </summary>
        /// <param name="layoutCode">Hexadecimal string representing layout code</param>
        /// <param name="layoutMapping">Layout keys</param>
        /// <returns></returns>
        Result GetKeyboardLayoutMapping(string layoutCode, out string layoutMapping);

        /// <summary>
        /// Resets the keyboard.
        /// </summary>
        Result ResetKeyboard();
    }

    /// <summary>
    /// Represents a clipboard event.
    /// </summary>
    public interface IClipboard: IDisposable
    {
        /// <summary>
        /// Gets if the implementation provides clipboard support.
        /// </summary>
        bool Supported { get; }

        /// <summary>
        /// Contains the clipboard information to be transfered.
        /// </summary>
        event Action<ClipboardDataObject> Event;

        /// <summary>
        /// Registers for the clipboard copy events.
        /// </summary>
        bool RegisterClipboardCopyEvents();

        /// <summary>
        /// Sets the clipboard data.
        /// </summary>
        Result SetText(ClipboardDataObject clipboardData);

        /// <summary>
        /// Gets the supported clipboard formats.
        /// </summary>
        IEnumerable<ClipboardFormat> GetSupportedClipboardFormat();

        /// <summary>
        /// Gets if the instance has been disposed.
        /// </summary>
        bool IsDisposed { get; }
    }

    /// <summary>
    /// Represents input subsystem.
    /// </summary>
    public interface IInput: IDisposable
    {
        /// <summary>
        /// Returns the mouse support instance.
        /// </summary>
        IMouseInput Mouse { get; }

        /// <summary>
        /// Returns the touch display support instance.
        /// </summary>
        ITouchInput Touch { get; }

        /// <summary>
        /// Returns the keyboard support instance.
        /// </summary>
        IKeyboardInput Keyboard { get; }

        /// <summary>
        /// Returns the clipboard support instance.
        /// </summary>
        IClipboard Clipboard { get; }

        /// <summary>
        /// Gets if the input event security is enabled.
        /// </summary>
        bool GetIsInputEventSecurityEnabled();

        /// <summary>
        /// Gets if the instance has been disposed.
        /// </summary>
        bool IsDisposed { get; }
    }
}
