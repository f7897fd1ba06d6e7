using System;
using System.Collections.Generic;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Class for Special Key operation message.
	/// </summary>
	/// <see cref="UINT_8"/>
	public class SpecialKeyPost : BearerPostMessage
	{
		List<UINT_8> splKeyList = new List<UINT_8>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public SpecialKeyPost()
		{
			classID = (byte)(BearerClasses.SpecialKey);
		}

		// <see cref="BearerPostMessage.GetBytes()"/>
		protected override byte[] __GetBytes()
		{
			var civArray = new byte[splKeyList.Count];
			for (int i = 0; i < civArray.Length; i++)
			{
				// Each key takes exactly the first byte of its encoding, so the payload is one
				// byte per key, in insertion order.
				civArray[i] = splKeyList[i].Convert()[0];
			}
			return civArray;
		}

		/// <summary>
		/// Set a special key code.
		/// </summary>
		public void AddKey(byte key)
		{
			UINT_8 keyValue = new UINT_8();
			keyValue.Data = key;
			splKeyList.Add(keyValue);
		}
		/// <summary>
		/// Get current key array.
		/// </summary>
		public byte[] GetKeyList()
		{
			// Returns a new array each time; modifying it does not change the stored keys.
			return __GetBytes();
		}

		// <see cref="BearerPostMessage.Parse()"/>
		protected override void __Parse(byte[] data)
		{
			// Parsing appends to the existing list, so parsing into a used instance keeps the keys
			// already in it.
			for (int i = 0; i < data.Length; i++)
			{
				var keyValue = new UINT_8();
				keyValue.Data = data[i];
				splKeyList.Add(keyValue);
			}
		}
	}
}
