namespace VeltaLio.Device.Sys.Streaming
{
    /// <summary>
	/// Interface for managing device-specific display settings such as wallpaper and animations.
	/// </summary>
	public interface IDeviceSettings
	{
		/// <summary>
		/// Gets a value indicating whether the system animation is enabled.
		/// </summary>
		bool IsSystemAnimationEnabled { get; }

		/// <summary>
		/// Gets a value indicating whether the window content is enabled.
		/// </summary>
		bool IsWindowContentEnabled { get; }

		/// <summary>
		/// Gets a value indicating whether the wallpaper is enabled.
		/// </summary>
		bool IsWallpaperEnabled { get; }

		/// <summary>
		/// Gets the path to the current wallpaper image.
		/// </summary>
		string WallPaperPath { get; }

		/// <summary>
		/// Sets the window animations for the device.
		/// </summary>
		/// <param name="enable">if set to <c>true</c> to enable animations.</param>
		/// <returns>The current state of the animations.</returns>
		bool SetWindowAnimations(bool enable);

		/// <summary>
		/// Sets the desktop wallpaper to the specified file.
		/// </summary>
		/// <param name="wallpaperPath">The path to the wallpaper image file.</param>
		/// <returns>True if the wallpaper is set successfully, otherwise false.</returns>
		bool SetDesktopWallpaper(string wallpaperPath);

		/// <summary>
		/// Sets the window content to be shown while dragging the window.
		/// </summary>
		/// <param name="showContents">if set to <c>true</c> to show window contents while dragging.</param>
		/// <returns>True if the value is set successfully, otherwise false.</returns>
		bool SetShowWindowContentsWhileDragging(bool showContents);

		/// <summary>
		/// Optimizes the desktop settings for streaming performance.
		/// </summary>
		/// <param name="removeWallpaper">if set to <c>true</c> removes the wallpaper from the device.</param>
		void OptimizeDesktopForStreaming(bool removeWallpaper);

		/// <summary>
		/// Restores the device's desktop settings to their original state.
		/// </summary>
		void RestoreDesktopSettings();
	}
}
