/*
 * Defines display rotations and ChangeDisplaySettings result codes, plus a service that reads,
 * lists and sets display modes for a device name and display index.
 */
using System;
using System.Collections.Generic;

namespace VeltaLio.Device.Sys
{
	/// <summary>
	/// Defines the rotation of a display.
	/// </summary>
	public enum DeviceOrientation
	{
		Default = 0,
		Clockwise90 = 1,
		Clockwise180 = 2,
		Clockwise270 = 3,
	}

	/// <summary>
	/// Defines the return values of ChangeDisplaySettings.
	/// </summary>
	public enum DisplayChangeResult
	{
		/// <summary>
		/// Negative values are failures, 0 is success, and 1 means the change takes effect only
		/// after a restart.
		/// </summary>
		BadDualView = -6,
		BadParam = -5,
		BadFlags = -4,
		NotUpdated = -3,
		BadMode = -2,
		Failed = -1,
		Successful = 0,
		Restart = 1
	}
    
	public interface IDisplaySettingsService
	{
		bool IsDisplayChanged { get; set; }

		event EventHandler DisplaySettingsChanged;

		/// <summary>
		/// When displayId is omitted it is 0, so each of the three methods targets that display
		/// unless told otherwise.
		/// </summary>
		DisplayResolution GetCurrentDisplayResolution(string deviceName, int displayId = 0);

		bool SetDisplayResolution(DisplayResolution settings, string deviceName, int displayId = 0);

		List<DisplayResolution> GetDisplayResolutions(string deviceName, int displayId = 0);
    }
}
