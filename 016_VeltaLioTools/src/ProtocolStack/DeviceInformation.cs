using System;
using System.Collections.Generic;

namespace VeltaLio.Tools.ProtocolStack
{
    /// <summary>
    /// The device as reported in the "Assist.Device.Information" query node (JSON).
    /// </summary>
    public class DeviceInformation
    {
        public string OperatingSystem { get; set; }
        public string OSVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string AppVersion { get; set; }
        public byte CurrentOperatingMode { get; set; }
        public bool UnattendedSupported { get; set; }
        public int DeviceSKU { get; set; }
    }

    /// <summary>
    /// What the device offers, as reported in the "Assist.Device.Capabilities" query node (JSON).
    /// Features holds ToolFeatures flags.
    /// </summary>
    public class DeviceCapabilities
    {
        public long Features { get; set; }
        public string SupportedReachability { get; set; }
        public bool IsEmailBasedAuthentication { get; set; }
        public ToolList SupportedTools { get; set; } = new ToolList();
        public AuthModeList SupportedAuthModes { get; set; } = new AuthModeList();

        public class ToolList
        {
            public List<int> Tools { get; set; } = new List<int>();
        }

        public class AuthModeList
        {
            public List<ushort> AuthModes { get; set; } = new List<ushort>();
        }
    }

    [Flags]
    public enum ToolFeatures : long
    {
        NONE = 0,
        SCREEN_VIEW = 1,
        SECURE_SCREEN_VIEW = 2,
        REMOTE_CONTROL_MODE_SELECTION = 4,
        READ_MODE = 8,
        CONTROL_MODE = 16,
        WINDOW_SESSION = 32,
        FILE_TRANSFER = 64
    }
}
