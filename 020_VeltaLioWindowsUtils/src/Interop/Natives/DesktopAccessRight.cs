using System;

namespace VeltaLio.Windows.Utils.Interop.Natives
{
    [Flags]
    public enum DesktopAccessRight : uint
    {
        DESKTOP_READOBJECTS = 0x0001,
        DESKTOP_HOOKCONTROL = 0x0008,
        DESKTOP_JOURNALPLAYBACK = 0x0020,
        DESKTOP_WRITEOBJECTS = 0x0080,
        DESKTOP_SWITCHDESKTOP = 0x0100,
    }
}
