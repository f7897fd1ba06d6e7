using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	public class SetToolbarVisibilityPost : BearerPostMessage
	{
		STRING_UNICODE homeLocation;

		public SetToolbarVisibilityPost()
		{
			classID = (byte)BearerClasses.SetToolbarVisibility;
			homeLocation = new STRING_UNICODE();
		}

		public string Home
		{
			get => homeLocation.Data;
			set => homeLocation.Data = value;
		}

		/// <summary>
		/// Parameter to identify the toolbar visibility information to be set as
		/// remote Toolbar visibility message.
		/// </summary>
		public ToolbarVisibility Visibility { get; set; }

		// <see cref="BearerRequestMessage.GetBytes()"/>
		protected override byte[] __GetBytes()
		{
			// Layout: the visibility byte followed by the Unicode home-location string.
			var bytes = new Byte[homeLocation.DataLength + 1];
			bytes[0] = (byte)Visibility;

			Buffer.BlockCopy(homeLocation.Convert(), 0, bytes, 1, homeLocation.DataLength);

			return bytes;
		}

		// <see cref="BearerRequestMessage.Parse()"/>
		protected override void __Parse(byte[] data)
		{
			// Throws on an empty payload; the string starts at offset 1.
			Visibility = (ToolbarVisibility)data[0];
			homeLocation.Parse(data, 1);
		}
	}
}
