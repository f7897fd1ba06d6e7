/*
 * Requests a curtain mode change with a 16-bit mode value followed by Unicode overlay text. The
 * mode enum is stored through a UInt16 cast, and serialization and parsing both place the text
 * immediately after the mode field.
 */
using System;
using System.Collections.Generic;

using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	public class CurtainModeRequest : BearerRequestMessage
	{
		private readonly UINT_16 curtainMode;
		private readonly STRING_UNICODE overlayText;

		public CurtainModeRequest()
		{
			this.classID = (uint)MessageClassIDs.CurtainModeRequest;
			curtainMode = new UINT_16();
			overlayText = new STRING_UNICODE();
		}

		public CurtainModes CurtainMode
		{
			get { return (CurtainModes)curtainMode.Data; }
			set { curtainMode.Data = (UInt16)value; }
		}

		public string OverlayText
		{
			get { return overlayText.Data; }
			set { overlayText.Data = value; }
		}

		protected override byte[] __GetBytes()
		{
			byte[] data = new byte[curtainMode.DataLength + overlayText.DataLength];
			int position = 0;
			curtainMode.Convert().CopyTo(data, position);
			position += curtainMode.DataLength;
			overlayText.Convert().CopyTo(data, position);
			return data;
		}

		protected override void __Parse(byte[] data)
		{
			int position = 0;
			// The mode is read at offset 0 and the text starts at the mode field's DataLength, the
			// same place __GetBytes writes it.
			curtainMode.Parse(data, position, curtainMode.DataLength);
			position += curtainMode.DataLength;
			overlayText.Parse(data, position, overlayText.DataLength);             
		}
	}
}
