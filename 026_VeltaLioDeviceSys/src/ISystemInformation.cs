using System;

namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// Provides access to specific information about the system.
    /// </summary>
    public interface ISystemInformation
    {
        /// <summary>
        /// Gets or sets a string that uniquely identifies the device.
        /// </summary>
        /// <value>Unique device identifier.</value>
        string Identifier { get; set; }

        /// <summary>
        /// Gets the name of the computer running VeltaLio.
        /// </summary>
        /// <value>Device name</value>
        string Name { get; }

        /// <summary>
        /// Gets the operating system.
        /// </summary>
        /// <value>The operating system.</value>
        string OperatingSystem { get; }

        /// <summary>
        /// Gets the system architecture (32-bit or 64-bit).
        /// </summary>
        /// <value>The system architecture.</value>
        string SystemArchitecture { get; }

        /// <summary>
        /// The operating system version is kept separate from the kernel version, and the two can
        /// differ.
        /// </summary>
        string OperatingSystemVersion { get; }

        string OperatingSystemKernelVersion { get; }

        /// <summary>
        /// Manufacturer, model, firmware and hardware version identify the physical device.
        /// </summary>
        string Manufacturer { get; }

        string Model { get; }

        string FirmwareVersion { get; }

        string HardwareVersion { get; }

        /// <summary>
        /// Name and version of the agent application, not of the operating system.
        /// </summary>
        string ApplicationName { get; }

        string ApplicationVersion { get; }
        
        /// <summary>
        /// Culture is returned as a string rather than a CultureInfo, so callers must parse it
        /// before use in formatting.
        /// </summary>
        string Culture { get; }
    }
}
