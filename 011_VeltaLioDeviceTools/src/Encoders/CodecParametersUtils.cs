using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using VeltaLio.Diagnostics;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC;

namespace VeltaLio.Device.Tools.Encoders {

/// <summary>
/// These helpers build, check, merge and parse the string key/value codec settings shared by device
/// and console. Bitrates are in bits per second and frame rates in frames per second.
/// </summary>
public static class CodecParametersUtils
{
  public const int ManualModeMinAcceptedBitrate = 700_000;                ///< Minimum accepted bitrate for manual mode
  public const int AutoModeMinAcceptedBitrate   = 2_000_000;             ///< Minimum accepted bitrate for automatic mode
  public const int MaxAcceptedBitrate           = 5_000_000;            ///< Maximum accepted bitrate for both automatic and manual mode
  public const int MaxFrameRate                 = 32;                   ///< Maximum frame rate
  public const int DefaultFrameRate             = 16;                   ///< Default frame rate
  public const int MinFrameRate                 = 5;                    ///< Minimum frame rate

  public const float MotionFactor               = 2.0f;                 ///< Motion factor used to calculate suggested bitrate
  public const float QualityFactor              = 0.07f;                ///< Quality factor used to calculate suggested bitrate

  /// <summary>
  ///  Returns default codec parameters for the specified image encoding and active display.
  /// </summary>
  /// <param name="activeDisplay">Active display</param>
  /// <param name="encoding">Image encoding</param>
  /// <param name="hasHardwareSupport">True if hardware acceleration is supported, false otherwise</param>
  /// <returns>Default codec parameters</returns>
  public static CodecParameters GetDefaultCodecParameters(IDisplayDevice activeDisplay, ImageEncoding encoding, bool hasHardwareSupport)
  {
    // The display bounds drive all bitrate values, so there is nothing to fall back to when it is
    // null.
    if (activeDisplay == null)
    { throw new ArgumentNullException(nameof(activeDisplay), "activeDisplay parameter cannot be null"); }

    /// Output parameters
    double outputMaxFrameRate    = MaxFrameRate;
    double outputMinFrameRate    = MinFrameRate;
    int outputMaxBitrate;          ///< Suggested max bitrate
    int outputMinBitrate;          ///< Suggested min bitrate
    int outputDefaultBitrate;      ///< Suggested default bitrate

    double difX = activeDisplay.Bounds.Width;
    double difY = activeDisplay.Bounds.Height;

    // motion parameter is calculated assuming the Content is classified in high resolution
    // desktop full of descktop elements (windows, text, gameplay) full color

    outputMaxBitrate       = (int) Math.Min(outputMaxFrameRate * difX * difY * MotionFactor * QualityFactor, MaxAcceptedBitrate);
    // The floor is applied before the cap, so a small display ends with min equal to max. For
    // 640x480: max = 32*640*480*2*0.07 = 1,376,256, and the floor of 2,000,000 is then capped down
    // to that same 1,376,256.
    outputMinBitrate       = (int) Math.Min(Math.Max(outputMinFrameRate * difX * difY * MotionFactor * QualityFactor, AutoModeMinAcceptedBitrate), outputMaxBitrate);
    outputDefaultBitrate   = (outputMaxBitrate + outputMinBitrate) / 2;
    // This runs after the default is computed on purpose. The default is the midpoint of the
    // auto-mode range, while the advertised minimum is lowered to the manual-mode floor. For
    // 1920x1080: max = 9,289,728, capped to 5,000,000. min = 1,451,520, raised to 2,000,000. The
    // default is 3,500,000, and the advertised min becomes 700,000.
    outputMinBitrate       = ManualModeMinAcceptedBitrate;

    // The numeric values are written in their default string form, and the bitrates are whole bits
    // per second. TryGetBitmapEncoderOptionsFromDictionary reads these same keys back.
    return new CodecParameters()
    {
      RefCodecName = encoding.ToString(), Parameters = new List<CodecParameter>()
      {
        new CodecParameter() { Name = "available-profiles",       Value = "Baseline,Main,High" },
        new CodecParameter() { Name = "selected-profile",         Value = "High" },
        new CodecParameter() { Name = "supported-bitrate-types",  Value = "Cbr,Vbr" },
        new CodecParameter() { Name = "selected-bitrate-type",    Value = "Cbr" },
        new CodecParameter() { Name = "min-frame-rate",           Value = $"{MinFrameRate}" },
        new CodecParameter() { Name = "max-frame-rate",           Value = $"{MaxFrameRate}" },
        new CodecParameter() { Name = "selected-frame-rate",      Value = $"{DefaultFrameRate}" },
        new CodecParameter() { Name = "min-bitrate-bps",          Value = $"{outputMinBitrate}" },
        new CodecParameter() { Name = "max-bitrate-bps",          Value = $"{outputMaxBitrate}" },
        new CodecParameter() { Name = "selected-bitrate-bps",     Value = $"{outputDefaultBitrate}" },
        new CodecParameter() { Name = "use-hardware",             Value = $"{hasHardwareSupport}" },
        new CodecParameter() { Name = "selected-scaling-factor",  Value = "1.0" },
        new CodecParameter() { Name = "use-grayscale",   Value = "false" },
      }
    };
  }
  #region Utilities
  /// <summary>
  ///   Check resolution compatibility for staying at or above 16px and being a multiple of 16px
  ///   considering the scale factor.
  ///   From config.cfg documentation:
  ///   Width and Height of the captured screen must be greater than or equal to 16 px
  ///   and they must be a multiple of 16. The scale factor must be adjusted accordingly.
  /// </summary>
  /// <param name="originalWidth">Original width of the captured screen</param>
  /// <param name="originalHeight">Original height of the captured screen</param>
  /// <param name="scaleFactor">Scale factor to check</param>
  /// <returns>True if resolution is compatible for H264 encoding, False otherwise</returns>
  public static bool IsResolutionDirectlySuitableForH264Encoding(int originalWidth, int originalHeight, float scaleFactor)
  {
    // Calculate scaled dimensions
    double scaledWidth  = originalWidth * scaleFactor;
    double scaledHeight = originalHeight * scaleFactor;

    // Check if the scaled dimensions are exact integers
    if (Math.Abs(scaledWidth - Math.Round(scaledWidth)) > 1e-4 || Math.Abs(scaledHeight - Math.Round(scaledHeight)) > 1e-4)
    { return false; }

    // Convert to integer
    int width  = (int) Math.Round(scaledWidth);
    // Rounding rather than truncating keeps a product like 1023.99997 at 1024.
    int height = (int) Math.Round(scaledHeight);

    // Check if the scaled dimensions are:
    // - greater than or equal to 16
    // - multiples of 16
    if (width < DefaultFrameRate || height < DefaultFrameRate || width % DefaultFrameRate != 0 || height % DefaultFrameRate != 0)
    { return false; }

    // Both dimensions are integers of at least 16 and divisible by 16. For example, 1920x1080 at
    // 0.5 gives 960x540. 960 passes but 540 fails, so the result is false.
    return true;
  }
  /// <summary>
  /// Merge encoding parameters from console into encoding parameters from device.
  /// Parameters coming from console should override parameters from device.
  /// </summary>
  /// <param name="currentEncodingsParameters">Current encoding parameters</param>
  /// <param name="newEncodingsParameters">New encoding parameters</param>
  public static void MergeEncodingsParameters(List<CodecParameters> currentEncodingsParameters, List<CodecParameters> newEncodingsParameters)
  {
    // This pairs every current codec with every new codec whose RefCodecName matches
    // case-insensitively. Only parameters the device already has are overwritten. Console keys
    // with no device counterpart are not added. If several console entries match one codec, they
    // are applied in list order, so the last one wins. A null RefCodecName on either side throws.
    foreach((Dictionary<string, string> newCodecParametersDict, CodecParameter codecParameter) in currentEncodingsParameters.SelectMany(currentEncodingParameters => newEncodingsParameters, (currentEncodingParameters, newEncodingParameters) => (currentEncodingParameters, newEncodingParameters))
                                     .Where(a => a.currentEncodingParameters.RefCodecName.ToUpper() == a.newEncodingParameters.RefCodecName.ToUpper())
                                     .Select(a => (a, newCodecParametersDict: a.newEncodingParameters.ParametersDict))
                                     .SelectMany(a => a.a.currentEncodingParameters.Parameters, (a, codecParameter) => (a, codecParameter))
                                     .Where(a => a.a.newCodecParametersDict.ContainsKey(a.codecParameter.Name))
                                     .Select(a => (a.a.newCodecParametersDict, a.codecParameter)))
    {
      Logger.LogInformation("Imaging", nameof(MergeEncodingsParameters), $"Overriding codec parameter '{codecParameter.Name}' from console. Old value: {codecParameter.Value} New Value: {newCodecParametersDict[codecParameter.Name]}");
      // This changes the CodecParameter object in place, so anything else holding the current list
      // sees the console value.
      codecParameter.Value = newCodecParametersDict[codecParameter.Name];
    }
  }
  /// <summary>
  /// Populates BitmapEncoderOptions from dictionary.
  /// </summary>
  /// <param name="codecParameters">Dictionary of codec parameters</param>
  /// <param name="encoderOptions">BitmapEncoderOptions instance to populate</param>
  /// <returns>True if options were populated successfully, false otherwise</returns>
  public static bool TryGetBitmapEncoderOptionsFromDictionary(IDictionary<string, string> codecParameters, ref BitmapEncoderOptions encoderOptions)
  {
    // The checks short-circuit, so evaluation stops at the first missing or invalid key and only
    // that key is logged. On false, encoderOptions is left unchanged.
    if(!TryGetIntValue(codecParameters,  "selected-frame-rate",   out int frameRate) ||
       !TryGetIntValue(codecParameters,  "selected-bitrate-bps",  out int bitrate) ||
       !TryGetIntValue(codecParameters,  "min-bitrate-bps",       out int minBitrate) ||
       !TryGetIntValue(codecParameters,  "max-bitrate-bps",       out int maxBitrate) ||
       !TryGetEnumValue<EncoderProfile>(codecParameters, "selected-profile",       out var encoderProfile) ||
       !TryGetEnumValue<BitrateType>(codecParameters, "selected-bitrate-type",  out var bitrateType) ||
       !TryGetBoolValue(codecParameters, "use-hardware",          out bool useHardware))
    { return false; }

    // Assignment only starts after every required key has parsed, so a failure never leaves the
    // options half filled.
    encoderOptions.FrameRate          = frameRate;
    encoderOptions.Bitrate            = bitrate;
    encoderOptions.MinBitrate         = minBitrate;
    encoderOptions.MaxBitrate         = maxBitrate;
    encoderOptions.Profile            = encoderProfile;
    encoderOptions.BitrateType        = bitrateType;
    encoderOptions.UseHardwareEncoding = useHardware;
    encoderOptions.ScaleFactor        = 1.0f;

    // Scaling is optional. A missing or unparsable value keeps the 1.0 already set above and logs
    // a warning rather than failing the whole parse.
    if (codecParameters.ContainsKey("selected-scaling-factor") && float.TryParse(codecParameters["selected-scaling-factor"], NumberStyles.Float, CultureInfo.InvariantCulture, out float scalingFactor))
    {
      // The accepted range is (0, 1], so scaling can only shrink the capture, never enlarge it.
      if (scalingFactor <= 0 || scalingFactor > 1)
      {
        Logger.LogWarning("ScreenStreamer", nameof(TryGetBitmapEncoderOptionsFromDictionary), $"Invalid selected-scaling-factor. {scalingFactor} is out of range. Using 1.0 as default value.");
      }
      else
      {
        encoderOptions.ScaleFactor = scalingFactor;
      }
    }
    else
    { Logger.LogWarning("ScreenStreamer", nameof(TryGetBitmapEncoderOptionsFromDictionary), "Invalid selected-scaling-factor. Using 1.0 as default value."); }

    // Grayscale is optional. A missing or invalid value leaves UseGrayscale as it was on entry and
    // only logs a warning.
    if (codecParameters.ContainsKey("use-grayscale") && bool.TryParse(codecParameters["use-grayscale"], out bool useGrayscale))
    { encoderOptions.UseGrayscale = useGrayscale; }
    else
    { Logger.LogWarning("ScreenStreamer", nameof(TryGetBitmapEncoderOptionsFromDictionary), "Invalid use-grayscale! Using false as default value."); }
    return true;
  }
  /// <summary>
  /// Parse value from codec parameters.
  /// Returns false if key is not found or value is not valid (<=0).
  /// </summary>
  /// <param name="codecParameters">Dictionary of codec parameters</param>
  /// <param name="key">Key to parse</param>
  /// <param name="value">Out parameter to store parsed value</param>
  /// <param name="logError">Whether to log error if key is not found or value is not valid</param>
  private static bool TryGetIntValue(IDictionary<string, string> codecParameters, string key, out int value, bool logError = true)
  {
    value = 0;
    // Zero and negative values are rejected along with missing or unparsable ones. A failed parse
    // leaves value at 0.
    if(!codecParameters.ContainsKey(key) || !int.TryParse(codecParameters[key], out value) || value <= 0)
    {
      if (logError)
      { Logger.LogError("ScreenStreamer", nameof(TryGetBitmapEncoderOptionsFromDictionary), $"Invalid {key}!"); }
      return false;
    }
    return true;
  }
  /// <summary>
  /// Parse enum value from codec parameters.
  /// Returns false if key is not found or value is not valid.
  /// </summary>
  /// <typeparam name="T">Enum type</typeparam>
  /// <param name="codecParameters">Dictionary of codec parameters</param>
  /// <param name="key">Key to parse</param>
  /// <param name="value">Out parameter to store parsed value</param>
  private static bool TryGetEnumValue<T>(IDictionary<string, string> codecParameters, string key, out T value) where T : struct
  {
    value = default;
    // Enum.TryParse is case-sensitive here and also accepts numeric strings, including numbers
    // that are not defined members of the enum.
    if(!codecParameters.ContainsKey(key) || !Enum.TryParse(codecParameters[key], out value))
    {
      Logger.LogError("ScreenStreamer", nameof(TryGetBitmapEncoderOptionsFromDictionary), $"Invalid {key}!");
      return false;
    }
    return true;
  }
  /// <summary>
  /// Parse bool value from codec parameters.
  /// Returns false if key is not found or value is not valid.
  /// </summary>
  /// <param name="codecParameters">Dictionary of codec parameters</param>
  /// <param name="key">Key to parse</param>
  /// <param name="value">Out parameter to store parsed value</param>
  private static bool TryGetBoolValue(IDictionary<string, string> codecParameters, string key, out bool value)
  {
    value = false;
    // Only the literal words true and false are accepted, ignoring case. Values like 1 or yes
    // fail.
    if(!codecParameters.ContainsKey(key) || !bool.TryParse(codecParameters[key], out value))
    {
      Logger.LogError("ScreenStreamer", nameof(TryGetBitmapEncoderOptionsFromDictionary), $"Invalid {key}!");
      return false;
    }
    return true;
  }
  #endregion
}

} // namespace VeltaLio.Device.Tools.Encoders
