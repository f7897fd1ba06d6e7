/*
 * Assembles one process-wide IEnvironment from small objects describing the machine, OS, user,
 * display and disk space. The static constructor builds the only instance, GetEnvironment hands it
 * out, and each property object is created once with it. SystemInformation and DisplayInformation
 * read through their own DeviceInfo instances. Memory and Storages instead query WMI or a
 * performance counter in static field initializers, so their figures are taken once per process
 * and never refreshed. Byte counts are reported as whole megabytes in text form.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Globalization;
using System.Runtime.InteropServices;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;

namespace VeltaLio.Application.Agent.Services
{
    public class Environment : IEnvironment
    {
        /// <summary>
        /// Created once by the static constructor; the private constructor leaves no other way to
        /// make an instance.
        /// </summary>
        private static IEnvironment environment;

        static Environment()
        {
            environment = new Environment();
        }

        public static IEnvironment GetEnvironment()
        {
            return environment;
        }

        public ISystemInformation SystemInformation { get; } = new SystemInformation();

        public IDisplayInformation DisplayInformation { get; } = new DisplayInformation();

        public IUser User { get; } = new User();

        public IDevices Devices { get; } = new Devices();

        public IDiskEncryption DiskEncryption { get; } = new DiskEncryption();

        private Environment() { }

        public IMemory Memory { get { return null; } }

        public INetworkInformation NetworkInformation { get { return null; } }

        public DeviceReachability Reachability => DeviceReachability.Internet;

    }

    internal class SystemInformation : ISystemInformation
    {
        public SystemInformation() 
        {
            // Identifier is read once here and stored, whereas the other members forward to
            // deviceInfo each time they are read. The setter can replace it later.
            Identifier = deviceInfo.Identifier;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so deviceInfo already exists when
        /// the constructor reads Identifier.
        /// </summary>
        private DeviceInfo deviceInfo = new();

        public string Identifier { get; set; }

        public string Name { get => System.Environment.MachineName; }

        public string OperatingSystem => "Windows";

        public string SystemArchitecture
        {
            get
            {
                // Distinguishes only a 32-bit from a 64-bit operating system, whatever the bitness
                // of the running process.
                if (System.Environment.Is64BitOperatingSystem == false)
                {
                    return "x86";
                }
                return "x64";
            }
        }

        public string OperatingSystemVersion => deviceInfo.SystemVersion;

        public string OperatingSystemKernelVersion => System.Environment.OSVersion.ToString();

        public string Manufacturer => deviceInfo.Manufacturer;

        public string Model => deviceInfo.Model;

        public string FirmwareVersion => deviceInfo.FirmwareVersion;

        public string HardwareVersion => "";

        public string ApplicationName => "";

        public string ApplicationVersion => deviceInfo.ApplicationVersion;

        public string Culture { get => deviceInfo.CultureName; }
    }

    internal class Memory : IMemory
    {
        /// <summary>
        /// Static initializers run once, in textual order, when Memory is first used. An exception
        /// thrown by GetinstalledCapacity is not caught here and surfaces as
        /// TypeInitializationException.
        /// </summary>
        private static long installedCapacity = GetinstalledCapacity();
        private static long ramAvailable = GetRAMAvailableUsage();

        public string Total
        {
            get
            {
                return GetMBFromBytes(installedCapacity.ToString());
            }
        }

        public string Free
        {
            get
            {
                return GetMBFromBytes(ramAvailable.ToString());
            }
        }

        public string InUse // Computed just for convinence
        {
            get
            {
                return GetMBFromBytes(MemUsed);
            }
        }

        /// <summary>
        /// Computed per instance from the two static snapshots, so InUse is Total minus Free as of
        /// type initialization. If the counter read failed and ramAvailable is 0, InUse equals
        /// Total.
        /// </summary>
        private string MemUsed = (installedCapacity - ramAvailable).ToString();
        

        private static string GetMBFromBytes(string MemSizeString)
        {
            long temp = Convert.ToInt64(MemSizeString, CultureInfo.InvariantCulture.NumberFormat);
            
            // Integer division truncates: 17179869184 bytes give 16384 MB, and 1048575 bytes give
            // 0 MB.
            temp = temp / 1024 / 1024;
            
            return (temp.ToString() + " MB");
        }

        private static long GetRAMAvailableUsage()
        {
            long result = 0;
            try
            {
                using (PerformanceCounter memPC = new PerformanceCounter("Memory", "Available Bytes"))
                {
                    // Convert.ToInt64 rounds the float counter value to the nearest whole number
                    // of bytes.
                    result = Convert.ToInt64(memPC.NextValue(), CultureInfo.InvariantCulture.NumberFormat); ;
                }
            }
            catch (Exception exception)
            {
                // Any failure, including a missing counter, is logged and leaves the result at 0,
                // so Free then reports "0 MB".
                Logger.LogError("Environment", "GetRAMAvailableUsage", "Exception" + exception);
            }

            return result;
        }

        private static long GetinstalledCapacity()
        {
            long capacity = 0;
            int modules = 0;
            long size = 0;
            // The WHERE clause drops modules that report no capacity; the Capacity of each
            // remaining module is added to the total.
            using (ManagementObjectSearcher mosPhycialMemory = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PhysicalMemory WHERE Capacity > 0"))
            {
                using ManagementObjectCollection r = mosPhycialMemory.Get();
                foreach (ManagementObject moPhycialMemory in r)
                {
                    modules++;
                    size = Convert.ToInt64(moPhycialMemory["Capacity"], CultureInfo.InvariantCulture.NumberFormat);
                    capacity = capacity + size;
                }

                return capacity;
            }
        }
    }

    internal class User : IUser
    {
        public string Id => "";

        public string Account => System.Environment.UserName;

        public string Domain => System.Environment.UserDomainName;

        public string FullName => "";

        public string FirstName => "";

        public string LastName => "";

        public string Email => "";

        public string Phone => "";
    }

    internal class DisplayInformation : IDisplayInformation
    {
        public DisplayOrientation NativeOrientation { get { return DisplayOrientation.Landscape; } }

        /// <summary>
        /// TryParse returns false for null or non-numeric text, so the property reports 0 instead
        /// of throwing. The width field serves only as the out target.
        /// </summary>
        public int ScreenWidth { get { return (int.TryParse(deviceInfo.ScreenWidth, out width)) ? width : 0; } }

        public int ScreenHeight { get { return (int.TryParse(deviceInfo.ScreenHeight, out height)) ? height : 0; } }

        private int width;

        private int height;

        private DeviceInfo deviceInfo = new DeviceInfo();
    }

    internal class Devices : IDevices
    {
        public IDisplayAdapters DisplayAdapters => throw new NotImplementedException();

        public IDisplayMonitors DisplayMonitors => throw new NotImplementedException();

        public IKeyboards Keyboards => throw new NotImplementedException();

        public INetworkAdapters NetworkAdapters => throw new NotImplementedException();

        public IProcessors Processors => throw new NotImplementedException();

        public IPower Power { get; } = new Power();

        public IRadios Radios { get; } = new Radios();

        public IStorages Storages { get; } = new Storages();
    }

    internal class Storages : IStorages
    {
        /// <summary>
        /// Holds the sum of Size over every Win32_LogicalDisk entry, and the next field holds the
        /// sum of FreeSpace; off Windows both are "0".
        /// </summary>
        static string physicalMemory = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? GetTotalPhysicalMemory() : "0";
        static string physicalMemAvailable = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? GetAvailablePhysicalMemory() : "0";
        /// <summary>
        /// Must stay after the two fields above, because static initializers run in order and this
        /// one parses their strings. Example: 500000000000 total and 200000000000 free give
        /// "300000000000", which InUse shows as 286102 MB.
        /// </summary>
        static string physicalMemUsed = (Convert.ToInt64(physicalMemory, CultureInfo.InvariantCulture.NumberFormat) - Convert.ToInt64(physicalMemAvailable, CultureInfo.InvariantCulture.NumberFormat)).ToString();

        public string Total
        {
            get
            {
                return GetMBFromBytes(physicalMemory);
            }
        }

        public string Free
        {
            get
            {
                return GetMBFromBytes(physicalMemAvailable);
            }
        }

        public string InUse
        {
            get
            {
                return GetMBFromBytes(physicalMemUsed);
            }
        }

        private static string GetTotalPhysicalMemory()
        {
            long TotalBytes = 0;
            using (ManagementObjectSearcher mosLogicalDisk = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk"))
            {
                using (ManagementObjectCollection moc = mosLogicalDisk.Get())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        // Entries whose Size is null are skipped instead of being converted.
                        if (mo["Size"] != null)
                        {
                            TotalBytes = TotalBytes + Convert.ToInt64(mo["Size"], CultureInfo.InvariantCulture.NumberFormat);
                        }
                    }
                    return TotalBytes.ToString();
                }
            }
        }
        private static string GetAvailablePhysicalMemory()
        {
            long TotalBytes = 0;
            using (ManagementObjectSearcher mosLogicalDisk = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk"))
            {
                using (ManagementObjectCollection moc = mosLogicalDisk.Get())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        // Same null check as in GetTotalPhysicalMemory, applied to FreeSpace.
                        if (mo["FreeSpace"] != null)
                        {
                            TotalBytes = TotalBytes + Convert.ToInt64(mo["FreeSpace"], CultureInfo.InvariantCulture.NumberFormat);
                        }
                    }
                    return TotalBytes.ToString();
                }
            }
        }

        private static string GetMBFromBytes(string MemSizeString)
        {
            long temp = Convert.ToInt64(MemSizeString, CultureInfo.InvariantCulture.NumberFormat);
            
            temp = temp / 1024 / 1024;
            
            return (temp.ToString() + " MB");
        }
    }

    internal class Radios : IRadios
    {
        public IBluetooth Bluetooth => throw new NotImplementedException();

        public IWiFi WiFi => throw new NotImplementedException();

        public IMobileBroadbandModem MobileBroadbandModem { get { return null; } }
    }
}
