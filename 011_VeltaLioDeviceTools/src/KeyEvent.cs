/*
 * Describes one key action as a delay, a key code and an event type, with a readable ToString.
 */
using VeltaLio.Tools.RemoteControl.BearerMessages;

namespace VeltaLio.Device.Tools
{
	public struct KeyEvent
	{
		public int Delay { get; set; }
		public ushort KeyCode { get; set; }
		public KeyEventType Event { get; set; }
		public override string ToString()
		{
			return $"Delay:{Delay}, KeyCode:{KeyCode}, Event:{Event}";
		}
	}
}
