using System.Runtime.InteropServices;

namespace VeltaLio.Application.Agent.Services.RemoteControl.Unicode
{
    /// <summary>
    /// The union of INPUT: the three records share offset 0, and INPUT.Type says which one is set.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct KeyboardINPUT
    {
        [FieldOffset(0)]
        public MOUSEINPUT Mouse;

        [FieldOffset(0)]
        public KEYBDINPUT Keyboard;

        [FieldOffset(0)]
        public HARDWAREINPUT Hardware;
    }
}
