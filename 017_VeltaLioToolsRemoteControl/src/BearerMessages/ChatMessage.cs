/*
 * Defines two chat posts, one carrying a list of single-byte key values and one carrying a Unicode
 * string. The key variant serializes one byte per key in insertion order and rebuilds the list
 * from the payload byte by byte. The string variant delegates both directions to its string field.
 */
using System;
using System.Collections.Generic;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class ChatMessage : BearerPostMessage
	{
		private readonly List<UINT_8> vkList = new List<UINT_8>();

		public ChatMessage()
		{
			classID = (uint)MessageClassIDs.ChatMessage;
		}

		protected override byte[] __GetBytes()
		{
			byte[] arData = new byte[vkList.Count];
			for (int i = 0; i < arData.Length; i++)
			{
				// Only the first byte of each key's conversion is kept, so the payload length
				// equals the key count.
				arData[i] = vkList[i].Convert()[0];
			}
			return arData;
		}

		public void AddKey(byte key)
		{
			UINT_8 uiKey = new UINT_8();
			uiKey.Data = key;
			vkList.Add(uiKey);
		}

		public byte[] GetKeyList()
		{
			return __GetBytes();
		}

		protected override void __Parse(byte[] data)
		{
			// Keys read from the payload are appended after any keys already in the list.
			for (int i = 0; i < data.Length; i++)
			{
				UINT_8 uiKey = new UINT_8();
				uiKey.Data = data[i];
				vkList.Add(uiKey);
			}
		}
	}
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class ChatMessageUnicode : BearerPostMessage
	{
		private readonly STRING_UNICODE msg;

		public ChatMessageUnicode()
		{
			classID = (uint)MessageClassIDs.ChatMessageUnicode;
			msg = new STRING_UNICODE();
		}

		public string Message
		{
			get { return msg.Data; }
			set { msg.Data = value; }
		}

		protected override byte[] __GetBytes()
		{
			return msg.Convert();
		}

		protected override void __Parse(byte[] data)
		{
			if (data == null) throw new ArgumentNullException("data");
			
			msg.Parse(data, 0, 0);
		}
	}
}
