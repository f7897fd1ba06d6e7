/*
 * Mirrors the display form of the Win32 DEVMODE structure so that native display-settings calls
 * can read and fill it. Sequential layout and the per-field MarshalAs attributes fix each field's
 * native width and offset, and the two names are fixed 32-character inline buffers. Initialize
 * should run before the struct is passed to native code: it gives both string fields a value and
 * records the marshalled size in dmSize.
 */
using System;
using System.Runtime.InteropServices;

namespace VeltaLio.Windows.Utils.Interop
{
    /// <summary>
    /// Fields are marshalled in the order they are declared, so reordering, adding or removing any
    /// field shifts every later offset and changes the size that Initialize reports.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEVMODE
    {
        /// <summary>
        /// ByValTStr with SizeConst 32 stores the name inline as a fixed 32-character buffer rather
        /// than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;

        [MarshalAs(UnmanagedType.U2)]
        public UInt16 dmSpecVersion;

        [MarshalAs(UnmanagedType.U2)]
        public UInt16 dmDriverVersion;

        [MarshalAs(UnmanagedType.U2)]
        public UInt16 dmSize;

        [MarshalAs(UnmanagedType.U2)]
        public UInt16 dmDriverExtra;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmFields;

        /// <summary>
        /// dmPosition, dmDisplayOrientation and dmDisplayFixedOutput fill the 16 bytes where native
        /// DEVMODE has a union with printer fields; only the display members are declared here.
        /// </summary>
        public POINTL dmPosition;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmDisplayOrientation;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmDisplayFixedOutput;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmColor;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmDuplex;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmYResolution;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmTTOption;

        [MarshalAs(UnmanagedType.I2)]
        public Int16 dmCollate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;

        [MarshalAs(UnmanagedType.U2)]
        public UInt16 dmLogPixels;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmBitsPerPel;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmPelsWidth;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmPelsHeight;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmDisplayFlags;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmDisplayFrequency;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmICMMethod;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmICMIntent;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmMediaType;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmDitherType;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmReserved1;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmReserved2;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmPanningWidth;

        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dmPanningHeight;

        public void Initialize()
        {
            // Thirty-two NUL characters keep both string fields non-null and exactly buffer-sized
            // before marshalling.
            dmDeviceName = new string(new char[32]);
            dmFormName = new string(new char[32]);
            // The size is taken from the marshaller's layout rather than hard-coded, so it follows
            // any change to the fields.
            dmSize = (ushort)Marshal.SizeOf(this);
        }

        /// <summary>
        /// Two 32-bit integers, 8 bytes in total, matching the native position point.
        /// </summary>
        public struct POINTL
        {
            public int x;
            public int y;
        }
    }
}
