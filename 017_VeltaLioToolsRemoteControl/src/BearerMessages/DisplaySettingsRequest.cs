/*
 * Request class 93 whose whole body is one DisplaySettingFeature. It shares class ID 93 with
 * DisplaySettingsPost in this namespace.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DisplaySettingsRequest : BearerRequestMessage
    {
        /// <summary>
        /// This property has only a getter, so the instance created here lives as long as the
        /// message, and __Parse fills it in place.
        /// </summary>
        public DisplaySettingFeature DisplaySetting { get; } = new DisplaySettingFeature();

        #region implementation

        public DisplaySettingsRequest()
        {
            classID = 93;
        }

        protected override byte[] __GetBytes()
        {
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
