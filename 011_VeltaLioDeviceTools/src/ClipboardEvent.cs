using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using System;
namespace VeltaLio.Device.Tools
{
	/// <summary>
	/// Static event hub: any code can raise a clipboard change and every subscriber receives it,
	/// with no instance to pass around.
	/// </summary>
	public static class ClipboardEvent
	{
		/// <summary>
		/// Subscribers stay referenced by this static event until they unsubscribe.
		/// </summary>
		public static event Action<ClipboardDataObject> Event;

		/// <summary>
		/// Raised when the win clipboard changes
		/// </summary>
		public static void RaiseEvent(ClipboardDataObject data)
		{
			// Raise the event
			Event?.Invoke(data);
		}
	}

	/// <summary>
	/// Value type, so each handler gets its own copy of the three fields.
	/// </summary>
	public struct ClipboardDataObject
	{
		public ClipboardFormat DataFormat { get; set; }
		public string PlainText { get; set; }
		public string HtmlText { get; set; }
	}
}
