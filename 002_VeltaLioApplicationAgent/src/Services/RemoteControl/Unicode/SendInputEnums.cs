/*
 * Native SendInput values: InputType fills INPUT.Type to pick the record kind, and KeyboardFlag
 * bits go into KEYBDINPUT.Flags.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace VeltaLio.Application.Agent.Services.RemoteControl.Unicode
{
    internal enum InputType : uint
    {
        Mouse = 0,
        Keyboard = 1,
        Hardware = 2
    }

    [Flags]
    // Keyboard event details
    [SuppressMessage("Design", "CA1027:Mark enums with FlagsAttribute", Justification = "Native types")]
    internal enum KeyboardFlag : uint
    {
        ExtendedKey = 0x0001,
        KeyUp = 0x0002,
        /// <summary>
        /// The bits combine, so Unicode | KeyUp is 0x0006.
        /// </summary>
        Unicode = 0x0004,
        ScanCode = 0x0008
    }
}
