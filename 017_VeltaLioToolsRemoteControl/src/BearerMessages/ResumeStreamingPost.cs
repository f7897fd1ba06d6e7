using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the ResumeStreaming post message. 
	/// </summary>
	public class ResumeStreamingPost : BearerPostMessage
	{
		readonly INT_32 displayId;

		public ResumeStreamingPost()
		{
			classID = (byte)BearerClasses.Resume;
			displayId = new INT_32();
		}

		/// <summary>
		/// The id of the display whose streaming is resumed.
		/// </summary>
		public int DisplayId
		{
			get { return displayId.Data; }
			set { displayId.Data = value; }
		}

		// <see cref="BearerPostMessage.__GetBytes()"/>
		protected override byte[] __GetBytes()
		{	
			// Unlike the request, neither serialization nor parsing here guards the payload
			// length.
			return displayId.Convert();
		}

		// <see cref="BearerPostMessage.__Parse(byte[])"/>
		protected override void __Parse(byte[] data)
		{		
			// No length or null check is made before parsing.
			displayId.Parse(data);
		}
	}
}
