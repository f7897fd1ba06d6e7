/*
 * One named display setting, made of a Unicode feature name followed by a one-byte value. It is
 * the body of both DisplaySettingsPost and DisplaySettingsRequest. Convert and __Parse walk the
 * two fields in the same order with a running offset, and DataLength is the sum of the two field
 * lengths. Convert's buffer and the offsets in __Parse therefore stay consistent.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class DisplaySettingFeature : ApData
    {
        private readonly STRING_UNICODE featureName;
        private readonly UINT_8 featureValue;

        public DisplaySettingFeature()
        {
            featureName = new STRING_UNICODE();
            featureValue = new UINT_8();
        }

        public string FeatureName
        {
            get => featureName.Data;
            set => featureName.Data = value;
        }

        public byte FeatureValue
        {
            get => featureValue.Data;
            set => featureValue.Data = value;
        }

        public override byte[] Convert()
        {
            // The buffer is sized from the current field lengths, so it reflects the name as it is
            // set at call time.
            var ret = new byte[featureName.DataLength + featureValue.DataLength];
            var index = 0;
            featureName.Convert().CopyTo(ret, index);
            index += featureName.DataLength;
            featureValue.Convert().CopyTo(ret, index);

            return ret;
        }

        public override int DataLength => featureName.DataLength + featureValue.DataLength;
        public override ApDataType Type => ApDataType.DISPLAYDEVICE;

        /// <summary>
        /// The length argument is not used. Each field determines its own extent from the data,
        /// starting at the offset left by the previous field.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            var index = startIndex;
            featureName.Parse(data, index);
            index += featureName.DataLength;
            // The value byte is read right after the name, at startIndex plus the name's
            // DataLength.
            featureValue.Parse(data, index);
        }

        public override string ToString()
        {
            return $"FeatureName: {FeatureName}, FeatureValue: {FeatureValue}";
        }
    }
}
