using System.ComponentModel;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Device information in grid format.
    /// </summary>
    [DefaultProperty("Imei")]
    public class DeviceInfoGrid
    {
        /// <summary>
        /// Battery level.
        /// </summary>
        private int batteryLevel;

        /// <summary>
        /// Manufactorer.
        /// </summary>
        private string manufacturer;

        /// <summary>
        /// Device is pocket PC.
        /// </summary>
        private bool isPocketPC;

        /// <summary>
        /// Device is smart phone.
        /// </summary>
        private bool isSmartphone = true;

        /// <summary>
        /// Platform.
        /// </summary>
        private string platform;

        /// <summary>
        /// Platform name.
        /// </summary>
        private string platformName;

        /// <summary>
        /// Platform type.
        /// </summary>
        private string platformType;

        /// <summary>
        /// Build.
        /// </summary>
        private int build;

        /// <summary>
        /// Build major.
        /// </summary>
        private int buildMajor;

        /// <summary>
        /// Build minor.
        /// </summary>
        private int buildMinor;

        /// <summary>
        /// Revision.
        /// </summary>
        private int revision;

        /// <summary>
        /// Imei.
        /// </summary>
        private string imei;

        /// <summary>
        /// Imsi.
        /// </summary>
        private string imsi;

        /// <summary>
        /// Operator.
        /// </summary>
        private string _operator;

        /// <summary>
        /// Serial number.
        /// </summary>
        private string serialNumber;

        /// <summary>
        /// Storage present.
        /// </summary>
        private bool isStoragePresent;

        /// <summary>
        /// Available memory.
        /// </summary>
        private string availableMemory;

        /// <summary>
        /// Total storage.
        /// </summary>
        private string totalStorage;

        /// <summary>
        /// Used size.
        /// </summary>
        private string usedSize;

        /// <summary>
        /// Available physical size.
        /// </summary>
        private string availablePhysicalSize;

        /// <summary>
        /// Total physical size.
        /// </summary>
        private string totalPhysicalSize;

        /// <summary>
        /// Processor name.
        /// </summary>
        private string processorName;

        /// <summary>
        /// Processor type.
        /// </summary>
        private string processorType;

        /// <summary>
        /// Processor count.
        /// </summary>
        private int processorCount;

        /// <summary>
        /// Finalizes an instance of the <see cref="DeviceInfoGrid"/> class.
        /// </summary>
        ~DeviceInfoGrid()
        {
        }

        /// <summary>
        /// Gets or sets the cpuUsage.
        /// </summary>
        [Category("Processor")]
        [Description("")]
        [ReadOnly(true)]
        public string CpuUsage { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the batteryLevel.
        /// </summary>
        [Category("Power")]
        [Description("")]
        [ReadOnly(true)]
        public int BatteryLevel
        {
            // Every property has ReadOnly(true), so a property grid shows the values but does not
            // let users edit them. Category groups them under Power, Device, Operating System,
            // Memory and Processor.
            get { return batteryLevel; }
            set { batteryLevel = value; }
        }

        /// <summary>
        /// Gets or sets the manufacturer.
        /// </summary>
        [Category("Device")]
        [Description("")]
        [ReadOnly(true)]
        public string Manufacturer
        {
            // Unlike DeviceDetails, the string fields here start as null. A grid built without a
            // parse shows them empty.
            get { return manufacturer; }
            set { manufacturer = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the present device is IsPocketPC.
        /// </summary>
        [Category("Device")]
        [Description("")]
        [ReadOnly(true)]
        public bool IsPocketPC
        {
            get { return isPocketPC; }
            set { isPocketPC = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the present device is IsSmartPhone.
        /// </summary>
        [Category("Device")]
        [Description("")]
        [ReadOnly(true)]
        public bool IsSmartPhone
        {
            // This defaults to true, the same as DeviceDetails, so a new grid reports a smartphone
            // before any data arrives.
            get { return isSmartphone; }
            set { isSmartphone = value; }
        }

        /// <summary>
        /// Gets or sets the imei.
        /// </summary>
        [Category("Device")]
        [Description("")]
        [ReadOnly(true)]
        public string Imei
        {
            // DefaultProperty names Imei, so a property grid selects this entry first.
            get { return imei; }
            set { imei = value; }
        }

        /// <summary>
        /// Gets or sets the imsi.
        /// </summary>
        [Category("Device")]
        [Description("")]
        [ReadOnly(true)]
        public string Imsi
        {
            get { return imsi; }
            set { imsi = value; }
        }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        [Category("Device")]
        [Description("")]
        [ReadOnly(true)]
        public string Operator
        {
            // The field is named _operator because operator is a C# keyword.
            get { return _operator; }
            set { _operator = value; }
        }

        /// <summary>
        /// Gets or sets the serialNumber.
        /// </summary>
        [Category("Device")]
        [Description("")]
        [ReadOnly(true)]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        [Category("Operating System")]
        [Description("")]
        [ReadOnly(true)]
        public string Platform
        {
            get { return platform; }
            set { platform = value; }
        }

        /// <summary>
        /// Gets or sets the platformName.
        /// </summary>
        [Category("Operating System")]
        [Description("")]
        [ReadOnly(true)]
        public string PlatformName
        {
            get { return platformName; }
            set { platformName = value; }
        }

        /// <summary>
        /// Gets or sets the platformType.
        /// </summary>
        [Category("Operating System")]
        [Description("")]
        [ReadOnly(true)]
        public string PlatformType
        {
            get { return platformType; }
            set { platformType = value; }
        }

        /// <summary>
        /// Gets or sets the build.
        /// </summary>
        [Category("Operating System")]
        [Description("")]
        [ReadOnly(true)]
        public int Build
        {
            get { return build; }
            set { build = value; }
        }

        /// <summary>
        /// Gets or sets the buildMajor.
        /// </summary>
        [Category("Operating System")]
        [Description("")]
        [ReadOnly(true)]
        public int BuildMajor
        {
            get { return buildMajor; }
            set { buildMajor = value; }
        }

        /// <summary>
        /// Gets or sets the buildMinor.
        /// </summary>
        [Category("Operating System")]
        [Description("")]
        [ReadOnly(true)]
        public int BuildMinor
        {
            get { return buildMinor; }
            set { buildMinor = value; }
        }

        /// <summary>
        /// Gets or sets the revision.
        /// </summary>
        [Category("Operating System")]
        [Description("")]
        [ReadOnly(true)]
        public int Revision
        {
            get { return revision; }
            set { revision = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a storage is icStoragePresent.
        /// </summary>
        [Category("Memory")]
        [Description("")]
        [ReadOnly(true)]
        public bool IsStoragePresent
        {
            get { return isStoragePresent; }
            set { isStoragePresent = value; }
        }

        /// <summary>
        /// Gets or sets the availableMemory.
        /// </summary>
        [Category("Memory")]
        [Description("")]
        [ReadOnly(true)]
        public string AvailableMemory
        {
            // Memory and storage figures are kept as the device's own strings. They are not parsed
            // into numbers, so their units are whatever the device sent.
            get { return availableMemory; }
            set { availableMemory = value; }
        }

        /// <summary>
        /// Gets or sets the totalStorage.
        /// </summary>
        [Category("Memory")]
        [Description("")]
        [ReadOnly(true)]
        public string TotalStorage
        {
            get { return totalStorage; }
            set { totalStorage = value; }
        }

        /// <summary>
        /// Gets or sets the usedSize.
        /// </summary>
        [Category("Memory")]
        [Description("")]
        [ReadOnly(true)]
        public string UsedSize
        {
            get { return usedSize; }
            set { usedSize = value; }
        }

        /// <summary>
        /// Gets or sets the availablePhysicalSize.
        /// </summary>
        [Category("Memory")]
        [Description("")]
        [ReadOnly(true)]
        public string AvailablePhysicalSize
        {
            get { return availablePhysicalSize; }
            set { availablePhysicalSize = value; }
        }

        /// <summary>
        /// Gets or sets the totalPhysicalSize.
        /// </summary>
        [Category("Memory")]
        [Description("")]
        [ReadOnly(true)]
        public string TotalPhysicalSize
        {
            get { return totalPhysicalSize; }
            set { totalPhysicalSize = value; }
        }

        /// <summary>
        /// Gets or sets the processorName.
        /// </summary>
        [Category("Processor")]
        [Description("")]
        [ReadOnly(true)]
        public string ProcessorName
        {
            get { return processorName; }
            set { processorName = value; }
        }

        /// <summary>
        /// Gets or sets the processorType.
        /// </summary>
        [Category("Processor")]
        [Description("")]
        [ReadOnly(true)]
        public string ProcessorType
        {
            get { return processorType; }
            set { processorType = value; }
        }

        /// <summary>
        /// Gets or sets the processorCount.
        /// </summary>
        [Category("Processor")]
        [Description("")]
        [ReadOnly(true)]
        public int ProcessorCount
        {
            // This count is copied as sent. Zero means the device reported zero or omitted the
            // element.
            get { return processorCount; }
            set { processorCount = value; }
        }
    }
}
