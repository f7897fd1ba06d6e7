using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// When RDC/PC sends this message then RDA should update the deivce settings.
    /// </summary>
    public class DisplaySettingsPost : BearerPostMessage
    {
        /// <summary>
        /// The setter allows the whole feature object to be swapped out before sending.
        /// </summary>
        public DisplaySettingFeature DisplaySetting { get; set; } = new DisplaySettingFeature();

        #region implementation

        public DisplaySettingsPost()
        {
            classID = 93;
        }

        protected override byte[] __GetBytes()
        {
            // The payload is exactly the DisplaySettingFeature: its name, then its value byte.
            return DisplaySetting.Convert();
        }

        protected override void __Parse(byte[] data)
        {
            // Sent to Remote Device Agent Only.
            DisplaySetting.Parse(data);
        }

        #endregion
    }
}
