using System;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.DeviceExtension;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Represents a request for information about a device
    /// extension, such as the terminal driver, thin printer
    /// or WebView.
    /// </summary>
    public class DeviceExtensionRequest : Messages.BearerRequestMessage
    {
        /// <summary>
        /// Holds the enum member's name as text, so both sides must use the same
        /// DeviceExtensionEnum member names.
        /// </summary>
        private readonly STRING_UNICODE extensionName = new STRING_UNICODE();

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceExtensionRequest()
        {
            classID = 27;
        }


        /// <summary>
        /// The extension for which the information is requested
        /// </summary>
        public DeviceExtensionEnum Extension
        {
            // Enum.Parse throws if the received name matches no DeviceExtensionEnum member, or if
            // no name has been set.
            get { return (DeviceExtensionEnum)Enum.Parse(typeof(DeviceExtensionEnum), extensionName.Data); }
            set { extensionName.Data = Enum.GetName(typeof(DeviceExtensionEnum), value); }
        }

        #region implementation

        protected override byte[] __GetBytes()
        {
            return extensionName.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            // The whole payload is the extension name, starting at offset 0.
            extensionName.Parse(data, 0, 0);
        }

        #endregion
    }
}
