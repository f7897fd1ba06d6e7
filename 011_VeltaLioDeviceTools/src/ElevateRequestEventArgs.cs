/*
 * Carries a tool id, a reference id and a numeric elevate type, all fixed at construction.
 */
namespace VeltaLio.Device.Tools
{
	public class ElevateRequestEventArgs
	{
		public ElevateRequestEventArgs(ushort toolId, int referenceId, int type)
		{
			ToolId = toolId;
			ReferenceId = referenceId;
			ElevateType = type;
		}

		public ushort ToolId { get; }
		public int ReferenceId { get; }
		public int ElevateType { get; }
	}
}
