namespace VeltaLio.Application.Communication.Models
{
    using System;

    /// <summary>
    /// What is the type supported by the device
    /// </summary>
    [Flags]
    public enum SupportedTypes
    {
        /// <summary>
        /// These are bit flags, so values combine; VDI | RDSH is 5.
        /// </summary>
        None = 0,
        VDI = 1,
        WVD_Win10 = 2,
        RDSH = 4
    }
}
