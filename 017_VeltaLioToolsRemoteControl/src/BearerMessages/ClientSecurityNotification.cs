/*
 * Reports a client security event as one type byte followed by raw notification bytes. The type
 * property converts between the policy enum and the stored byte. Parsing reads the type first so
 * that the info field can start right after it.
 */
using System;
using VeltaLio.Tools.Messages;
using System.Diagnostics.CodeAnalysis;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class ClientSecurityNotification : BearerPostMessage
	{
		private readonly UINT_8 notificationType = new UINT_8();
		private readonly ARRAY_RAWBYTE notificationInfo = new ARRAY_RAWBYTE();

		public ClientSecurityNotification()
		{
			classID = (uint)MessageClassIDs.ClientSecurityNotification;
		}

		public ClientSecurityPolicyType NotificationType
		{
			get { return (ClientSecurityPolicyType) notificationType.Data; }
			set { notificationType.Data = (byte) value; }
		}

		public byte[] NotificationInfo
		{
			get { return notificationInfo.Data; }
			set { notificationInfo.Data = value; }
		}	

		protected override byte[] __GetBytes()
		{
			// The output size is the type length plus the info length, and the info is copied
			// immediately after the type byte.
			byte[] arData = new byte[notificationType.DataLength + notificationInfo.DataLength];
			Buffer.BlockCopy(notificationType.Convert(), 0, arData, 0, notificationType.DataLength);
			Buffer.BlockCopy(notificationInfo.Convert(), 0, arData, notificationType.DataLength, notificationInfo.DataLength);
			return arData;
		}

		protected override void __Parse(byte[] data)
		{
			// A null payload is rejected before any field is touched.
			if (data == null) throw new ArgumentNullException("data");

			notificationType.Parse(data, 0, 0);
			notificationInfo.Parse(data, notificationType.DataLength, 0);
		}
	}
}
