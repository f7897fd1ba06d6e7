/*
 * Bit flags, each a distinct power of two, so channels combine and stay separable: Sms | Email is
 * 10.
 */
using System;

namespace VeltaLio.Device.Sys
{
	[Flags]
	public enum DeviceReachability
	{
		None = 0,
		UserInitiated = 1,
		Sms = 2,
		PortDirectedSms = 4,
		Email = 8,
		GoogleCloudMessaging = 0x10,
		ApplePushNotification = 0x20,
		AppInitiated = 0x40,
		WindowsPushNotification = 0x80,
		Internet = 0x100
	}
}
