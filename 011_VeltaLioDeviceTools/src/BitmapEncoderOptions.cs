/*
 * Holds encoder settings for frames, together with a scaling target. Setting ScaleFactor, Encoding
 * or Transform raises IsChanged, while the internal-set rate, profile and flag properties do not.
 * ResetChanged clears the flag, so a reader can apply the settings, reset, and later see whether
 * any of those three were set again. Because BitmapEncoderOptions is a struct, each copy carries
 * its own flag, and setting a property on a copy leaves the original unmarked. BitmapTransform
 * maps coordinates from a source size onto the scaled size.
 */
using System.Drawing;

namespace VeltaLio.Device.Tools
{
	public struct BitmapEncoderOptions
	{
		private float scaleFactor;

		public float ScaleFactor
		{
			get
			{
				return scaleFactor;
			}
			set
			{
				scaleFactor = value;
				IsChanged = true;
			}
		}

		private ImageEncoding encoding;
		public ImageEncoding Encoding
		{
			get
			{
				return encoding;
			}
			set
			{
				encoding = value;
				IsChanged = true;
			}
		}

		private BitmapTransform transform;
		public BitmapTransform Transform
		{
			get
			{
				return transform;
			}
			set
			{
				transform = value;
				IsChanged = true;
			}
		}
		public int FrameRate { get; internal set; }
		public int MaxBitrate { get; internal set; }
		public int Bitrate { get; internal set; }
		public int MinBitrate { get; internal set; }
		public BitrateType BitrateType { get; internal set; }
		public EncoderProfile Profile { get; internal set; }
		public bool UseHardwareEncoding { get; internal set; }
		public bool UseGrayscale { get; internal set; }
		internal bool IsChanged { get; private set; }

		/// <summary>
		/// Clears the flag so that a later setter call can be told apart from settings already
		/// taken up.
		/// </summary>
		internal void ResetChanged()
		{
			IsChanged = false;
		}

		public override string ToString()
		{
			return string.Format("Codec: {0} FrameRate: {1} Bitrate: {2} MinBitrate: {3} MaxBitrate: {4} Profile: {5} BitRateType: {6} UserHardwareEncoding: {7} ScaleFactor: {8} UseGrayscale = {9} IsChanged: {10}", Encoding, FrameRate, Bitrate, MinBitrate, MaxBitrate, Profile, BitrateType, UseHardwareEncoding, ScaleFactor, UseGrayscale, IsChanged);
		}
	}

	public struct BitmapTransform
	{
		/// <summary>
		/// Zero on both sides means there is no target: ShouldScale returns false and the GetScaled
		/// methods pass coordinates through unchanged.
		/// </summary>
		public static readonly BitmapTransform Empty = new BitmapTransform()
		{
			ScaledWidth = 0,
			ScaledHeight = 0,
		};

		public int ScaledWidth { get; set; }
		public int ScaledHeight { get; set; }

		/// <summary>
		/// Scales only when both target sides are set and at least one differs from the source.
		/// </summary>
		public bool ShouldScale(Size size)
		{
			return ShouldScale(size.Width, size.Height);
		}

		public bool ShouldScale(int width, int height)
		{
			// Example: a 640x480 target against a 1280x720 source gives true, while a 640x0 target
			// gives false.
			return ScaledWidth > 0 && ScaledHeight > 0 && (ScaledWidth != width || ScaledHeight != height);
		}

		public int GetScaledX(int originalWidth, int originalX)
		{
			if (ScaledWidth == 0)
			{
				return originalX;
			}
			else
			{
				// Integer division truncates: x 1000 on a 1280-wide source scaled to 640 gives
				// 500, and x 3 gives 1. An originalWidth of zero with a nonzero target throws
				// DivideByZeroException.
				return (originalX * ScaledWidth) / originalWidth;
			}
		}

		public int GetScaledY(int originalHeight, int originalY)
		{
			if (ScaledHeight == 0)
			{
				return originalY;
			}
			else
			{
				// Same truncating map on the vertical axis, decided only by whether ScaledHeight
				// is zero and independent of ScaledWidth.
				return (originalY * ScaledHeight) / originalHeight;
			}
		}
	}
}
