/*
 * Carries a tool id and its alert type, both set once in the constructor and read-only.
 */
using VeltaLio.Tools.RemoteControl.BearerMessages;

namespace VeltaLio.Device.Tools
{
	public class AlertUpdateEventArgs
	{
		public AlertUpdateEventArgs(ushort toolid, AlertType alert)
		{
			ToolId = toolid;
			Alert = alert;
		}

		public ushort ToolId { get; }
		public AlertType Alert { get; }
	}
}
