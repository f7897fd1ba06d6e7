using VeltaLio.Device.Tools.Encoders;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// Provides the image/video codecs and their parameters.
    /// </summary>
    public interface ICodecSupport
    {
        /// <summary>
        /// Gets the supported image/video codecs for a given DisplayDevice.
        /// </summary>
        Result GetSupportedEncodings(IDisplayDevice activeDisplay, out IEnumerable<ImageEncoding> encodings);

        /// <summary>
        /// Gets the default supported image/video encoders parameters. Only one parameter per encoding.
        /// </summary>
        Result GetSupportedEncodingsParameters(IDisplayDevice activeDisplay, out List<CodecParameters> supportedEncodingsParameters);

        /// <summary>
        /// Overrides the default image/video encoders parameters.
        /// </summary>
        Result OverrideDefaultEncodingsParameters(IDisplayDevice activeDisplay, List<CodecParameters> newEncodingsParameters);

        /// <summary>
        /// Updates the encoders for a new bitrate.
        /// </summary>
        Result UpdateBitrate(int bitrate);
    }
}

namespace VeltaLio.Device.Tools.Encoders
{
    /// <summary>
    /// Keys used in codec parameter maps exchanged between device and client; the string values are
    /// part of the wire contract, so renaming one breaks existing peers.
    /// </summary>
    public static class CodecParametersNames
    {
        public const string CodecName = "codec-name";
        public const string CodecInputSize = "codec-input-size";
        public const string AvailableProfiles = "available-profiles";
        public const string SelectedProfile = "selected-profile";
        /// <summary>
        /// Bitrate keys are in bits per second, not kilobits.
        /// </summary>
        public const string MinBitrateBps = "min-bitrate-bps";
        public const string MaxBitrateBps = "max-bitrate-bps";
        public const string SelectedBitrateBps = "selected-bitrate-bps";
        public const string MinFrameRate = "min-frame-rate";
        public const string MaxFrameRate  = "max-frame-rate";
        public const string SelectedFrameRate = "selected-frame-rate";
        /// <summary>
        /// Values for the bitrate type keys correspond to the BitrateType flags.
        /// </summary>
        public const string SupportedBitrateTypes = "supported-bitrate-types";
        public const string SelectedBitrateType = "selected-bitrate-type";
        public const string UseHardware = "use-hardware";
        /// <summary>
        /// Scaling factor applied to the captured frame before encoding.
        /// </summary>
        public const string SelectedScalingFactor = "selected-scaling-factor";
        public const string UseGrayscale = "use-grayscale";
    }
}
