/*
 * Pairs the reason for a display change with the display device it concerns, both read-only.
 */
using VeltaLio.Tools.RemoteControl.BearerMessages;

namespace VeltaLio.Device.Tools
{
	public class DisplayChangedEventArgs
	{
		public DisplayChangedEventArgs(DisplayChangedReason reason, IDisplayDevice display)
		{
			Reason = reason;
			Device = display;
		}

		public DisplayChangedReason Reason { get; }
		public IDisplayDevice Device { get; }
	}
}
