using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VeltaLio.Windows.Utils.Helper;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// Hardware and system facts of this device, read once at construction. WMI values that cannot
    /// be read are "notAvailable", as ManagementHelper reports them; the screen size is empty when
    /// no screen can be read.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo()
        {
            // WMI exists only on Windows; elsewhere the machine id stands for the serial number.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Identifier = ManagementHelper.GetClassProperty("Win32_BIOS", "SerialNumber");
                Manufacturer = ManagementHelper.GetClassProperty("Win32_ComputerSystem", "Manufacturer");
                Model = ManagementHelper.GetClassProperty("Win32_ComputerSystem", "Model");
                FirmwareVersion = ManagementHelper.GetClassProperty("Win32_BIOS", "SMBIOSBIOSVersion");
            }
            else
            {
                Identifier = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : string.Empty;
                Manufacturer = Model = FirmwareVersion = "notAvailable";
            }

            try
            {
                var bounds = Screen.PrimaryScreen.Bounds;
                ScreenWidth = bounds.Width.ToString(CultureInfo.InvariantCulture);
                ScreenHeight = bounds.Height.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                ScreenWidth = ScreenHeight = string.Empty;
            }
        }

        /// <summary>
        /// The system serial number.
        /// </summary>
        public string Identifier { get; }

        public string SystemVersion { get; } = System.Environment.OSVersion.Version.ToString();

        public string Manufacturer { get; }

        public string Model { get; }

        public string FirmwareVersion { get; }

        public string ApplicationVersion { get; } = (Assembly.GetEntryAssembly() ?? typeof(DeviceInfo).Assembly).GetName().Version.ToString();

        public string CultureName { get; } = CultureInfo.CurrentUICulture.Name;

        public string ScreenWidth { get; }

        public string ScreenHeight { get; }
    }
}
