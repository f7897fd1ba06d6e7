/*
 * Carries an opaque audio payload as a post message. The Audio property reads and replaces the
 * bytes held by one raw-byte field, and serialization and parsing both pass straight through that
 * field.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	public class AudioPost : BearerPostMessage
	{
		private readonly ARRAY_RAWBYTE rawAudioData;
		public AudioPost()
		{
			classID = (uint)MessageClassIDs.AudioPost;			
			rawAudioData = new ARRAY_RAWBYTE();
		}
		public byte[] Audio
		{
			get { return rawAudioData.Data; }
			set { rawAudioData.Data = value; }
		}	

		protected override byte[] __GetBytes()
		{
			byte[] arData = new byte[rawAudioData.DataLength];
			Buffer.BlockCopy(rawAudioData.Convert(), 0, arData, 0, rawAudioData.DataLength);
			return arData;
		}

		protected override void __Parse(byte[] data)
		{
			if (data == null) throw new ArgumentNullException("data");

			// The whole payload is handed to the field starting at offset zero.
			rawAudioData.Parse(data, 0, 0);
		}
	}
}
