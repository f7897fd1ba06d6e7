using System;
using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Holds information about the device.
    /// </summary>
    [Serializable]
    public class DeviceDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDetails"/> class.
        /// </summary>
        public DeviceDetails()
        {
        }

        /// <summary>
        /// Gets or sets the Power.
        /// </summary>
        [XmlElement("batterylevel")]
        public int BatteryLevel { get; set; }

        /// <summary>
        /// Gets or sets the Build.
        /// </summary>
        [XmlElement("build")]
        public int Build { get; set; }

        /// <summary>
        /// Gets or sets the Build Minor.
        /// </summary>
        [XmlElement("build_minor")]
        public int BuildMinor { get; set; }

        /// <summary>
        /// Gets or sets the Build Major.
        /// </summary>
        [XmlElement("buildmajor")]
        public int BuildMajor { get; set; }

        /// <summary>
        /// Gets or sets the Revision.
        /// </summary>
        [XmlElement("revision")]
        public int Revision { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it is a pocket PC.
        /// </summary>
        [XmlElement("IspocketpC")]
        public bool IsPocketPC { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is storage present.
        /// </summary>
        [XmlElement("isStoragepresent")]
        public bool IsStoragePresent { get; set; }

        /// <summary>
        /// Gets or sets the Processor Count.
        /// </summary>
        [XmlElement("processorcount")]
        public int ProcessorCount { get; set; }

        /// <summary>
        /// Gets or sets the Platform.
        /// </summary>
        [XmlElement("Platform")]
        public string Platform { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Name of the Platform.
        /// </summary>
        [XmlElement("platformname")]
        public string PlatformName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Platform Type.
        /// </summary>
        [XmlElement("platformtype")]
        public string PlatformType { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the name of the Manufacturer.
        /// </summary>
        [XmlElement("manufacturer")]
        public string Manufacturer { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether it is a smart phone.
        /// </summary>
        [XmlElement("Issmartphone")]
        public bool IsSmartphone { get; set; } = true;

        /// <summary>
        /// Gets or sets the Available Memory.
        /// </summary>
        [XmlElement("availablememory")]
        public string AvailableMemory { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Total Storage.
        /// </summary>
        [XmlElement("totalStorage")]
        public string TotalStorage { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Used Size.
        /// </summary>
        [XmlElement("usedsize")]
        public string UsedSize { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Available Physical Size.
        /// </summary>
        [XmlElement("availablephysicalsize")]
        public string AvailablePhysicalSize { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Total Physical Size.
        /// </summary>
        [XmlElement("totalphysicalsize")]
        public string TotalPhysicalSize { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Imei.
        /// </summary>
        [XmlElement("imei")]
        public string Imei { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Imsi.
        /// </summary>
        [XmlElement("imsi")]
        public string Imsi { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the name of the Operator.
        /// </summary>
        [XmlElement("OperatorName")]
        public string OperatorName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Serial Number.
        /// </summary>
        [XmlElement("serialnumber")]
        public string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Processor Name.
        /// </summary>
        [XmlElement("processorname")]
        public string ProcessorName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Processor Type.
        /// </summary>
        [XmlElement("processortype")]
        public string ProcessorType { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Cpu Usage.
        /// </summary>
        [XmlElement("cpu_usage")]
        public string CpuUsage { get; set; } = string.Empty;
    }
}
