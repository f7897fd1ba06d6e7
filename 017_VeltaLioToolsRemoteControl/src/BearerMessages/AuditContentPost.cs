/*
 * Serializes an audit record as a start time and an end time, followed by three raw byte arrays
 * for application name, package name and events. __GetBytes and __Parse walk the fields in the
 * same order with a running offset, so adding, removing or reordering a field has to be done in
 * both.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	public class AuditContentPost : BearerPostMessage
	{
		public INT_64 StartTime = new INT_64();
		public INT_64 EndTime = new INT_64();
		public ARRAY_RAWBYTE AppName = new ARRAY_RAWBYTE();
		public ARRAY_RAWBYTE PackageName = new ARRAY_RAWBYTE();
		public ARRAY_RAWBYTE Events = new ARRAY_RAWBYTE();

		public AuditContentPost()
		{
			classID = (uint)MessageClassIDs.AuditLogContentPost;
		}

		protected override byte[] __GetBytes()
		{
			byte[] arData = new byte[
				StartTime.DataLength +
				EndTime.DataLength +
				AppName.DataLength +
				PackageName.DataLength +
				Events.DataLength];            
			
			int position = 0;
			Buffer.BlockCopy(StartTime.Convert(), 0, arData, position, StartTime.DataLength);
			position += StartTime.DataLength;
			Buffer.BlockCopy(EndTime.Convert(), 0, arData, position, EndTime.DataLength);
			position += EndTime.DataLength;
			Buffer.BlockCopy(AppName.Convert(), 0, arData, position, AppName.DataLength);
			position += AppName.DataLength;
			Buffer.BlockCopy(PackageName.Convert(), 0, arData, position, PackageName.DataLength);
			position += PackageName.DataLength;
			Buffer.BlockCopy(Events.Convert(), 0, arData, position, Events.DataLength);
			return arData;
		}

		protected override void __Parse(byte[] data)
		{
			int position = 0;
			StartTime.Parse(data, position, StartTime.DataLength);
			position += StartTime.DataLength;
			EndTime.Parse(data, position, EndTime.DataLength);
			position += EndTime.DataLength;
			// The arrays are parsed with length 0, and the offset then advances by the DataLength
			// each one reports after parsing, so every later field depends on the one before it
			// having read its own extent correctly.
			AppName.Parse(data, position, 0);
			position += AppName.DataLength;
			PackageName.Parse(data, position, 0);
			position += PackageName.DataLength;
			Events.Parse(data, position, 0);
		}
	}
}
