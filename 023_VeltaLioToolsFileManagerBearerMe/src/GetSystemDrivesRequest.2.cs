/*
 * Requests the list of system drives. It has no body, so serialising returns null and parsing
 * ignores its input.
 */
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
	public class GetSystemDrivesRequest : BearerRequestMessage
	{
		public GetSystemDrivesRequest ()
		{
			classID = (int)BearerMessages.FileManagerClassID.GET_SYSTEM_DRIVE;
		}
		
		protected override byte[] __GetBytes ()
		{
			return null;
		}
		
		protected override void __Parse (byte[] data)
		{
		}
	}
}
