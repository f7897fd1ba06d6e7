using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Application.Agent.Services.RemoteControl.Unicode
{
    // SendInput operates with 4 different input structures.

    /// <summary>
    /// Sequential layout keeps field order for marshalling into the native mouse input record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEINPUT
    {
        public int X;
        public int Y;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    /// <summary>
    /// Sequential layout keeps field order for marshalling into the native keyboard input record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KEYBDINPUT
    {
        public ushort KeyCode;
        public ushort Scan;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HARDWAREINPUT
    {
        public uint Msg;
        public ushort ParamL;
        public ushort ParamH;
    }

    /// <summary>
    /// Type selects which union member Data represents; see InputType.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct INPUT
    {
        public uint Type;
        public KeyboardINPUT Data;
    }
}
