/*
 * Builds a DeviceExtension named DEVINFO from an environment snapshot, as tile groups of named,
 * numbered elements. The groups are device info, owner info, radio, wireless, storage, memory and
 * battery, added in that order. Each builder creates its group first and fills it inside a try
 * block. A failure while reading one source is logged, and the group comes back with whatever
 * elements were added before the failure. Null sources pass through null-conditional access and
 * yield groups with a name and id but no elements.
 */
using VeltaLio.Diagnostics;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using VeltaLio.Device.Sys;
using System.Linq;

namespace VeltaLio.Device.Tools
{
	internal static class DeviceExtensions
	{
		/// <summary>
		/// Shown for a screen size when either side is zero, and when no connected SSID can be
		/// read.
		/// </summary>
		private static readonly string NotAvailable = "Not Available";
		internal static DeviceExtension GetDeviceExtension(IEnvironment environment)
		{
			var DeviceExtension = new DeviceExtension();
			try
			{
				// Sub-objects are fetched with ?., so a null environment or Devices hands null to
				// the builders instead of throwing here.
				DeviceExtension.Extension.Tile.Groups.Add(GetDeviceInfoGroup(environment));
				DeviceExtension.Extension.Tile.Groups.Add(GetOwnerInfoGroup());
				DeviceExtension.Extension.Tile.Groups.Add(GetRadioInfoGroup(environment?.Devices?.Radios));
				DeviceExtension.Extension.Tile.Groups.Add(GetWirelessGroup(environment?.NetworkInformation));
				DeviceExtension.Extension.Tile.Groups.Add(GetPrimaryStorageGroup(environment?.Devices?.Storages));
				DeviceExtension.Extension.Tile.Groups.Add(GetRamGroup(environment?.Memory));
				DeviceExtension.Extension.Tile.Groups.Add(GetBatteryGroup(environment?.Devices?.Power));
				// Assigned after all groups, so an exception while adding a group leaves the name
				// unset and still returns the partial extension.
				DeviceExtension.Name = "DEVINFO";
			}
			catch (System.Exception ex)
			{
				Logger.Log("DeviceExtensions.GetInfoExtensionXML: " + ex?.ToString(), "EXCEPTION");
			}
			return DeviceExtension;
		}

		/// <summary>
		/// Element ids are fixed per field in the 1000 range. Elements appear only for the sources
		/// present, except Language and Time Zone, which are added in every case that does not
		/// throw.
		/// </summary>
		internal static Group GetDeviceInfoGroup(IEnvironment environment)
		{
			var group = new Group();
			group.Name = "Device Info";
			group.Id = 1000;
			try
			{
				Element element = null;
				var sysInfo = environment?.SystemInformation;
				// Model, manufacturer, OS, kernel and identifier are read only when system
				// information exists; otherwise none of these elements are added.
				if (sysInfo != null)
				{
					element = new Element();
					element.Name = "Model Number";
					element.Value = sysInfo.Model;
					element.Id = 1001;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Manufacturer Name";
					element.Value = sysInfo.Manufacturer;
					element.Id = 1004;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "OS Version";
					element.Value = sysInfo.OperatingSystemVersion;
					element.Id = 1005;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Kernel Version";
					element.Id = 1006;
					element.Value = sysInfo.OperatingSystemKernelVersion;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Operating System";
					element.Value = sysInfo.OperatingSystem;
					element.Id = 1008;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Device Id";
					element.Value = sysInfo.Identifier;
					element.Id = 1017;
					group.Elements.Add(element);
				}
				if (environment?.DisplayInformation != null)
				{
					element = new Element();
					element.Name = "Screen Size";
					// Either side being zero counts as unknown: 1920 and 0 give the not-available
					// text, while 1920 and 1080 give "1920 x 1080".
					if (environment.DisplayInformation.ScreenWidth != 0 && environment.DisplayInformation.ScreenHeight != 0)
					{
						element.Value = environment.DisplayInformation.ScreenWidth.ToString() + " x " + environment.DisplayInformation.ScreenHeight.ToString();
					}
					else
					{
						element.Value = NotAvailable;
					}
					element.Id = 1002;
					group.Elements.Add(element);
				}
				// Modem identity fields are added only when a broadband modem is present, so the
				// number of elements in the group varies by device.
				if (environment?.Devices?.Radios?.MobileBroadbandModem != null)
				{
					element = new Element();
					element.Name = "IMEI";
					element.Id = 1021;
					element.Value = environment.Devices.Radios.MobileBroadbandModem.Imei;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "IMSI";
					element.Id = 1023;
					element.Value = environment.Devices.Radios.MobileBroadbandModem.Imsi;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "ICC-ID";
					element.Id = 1024;
					element.Value = environment.Devices.Radios.MobileBroadbandModem.IccId;
					group.Elements.Add(element);
				}

				// Application version comes after the modem fields, so the element order does not
				// follow the ids.
				if (sysInfo != null)
				{
					element = new Element();
					element.Name = "Application Version";
					element.Id = 1028;
					element.Value = environment.SystemInformation.ApplicationVersion;
					group.Elements.Add(element);
				}

				element = new Element();
				element.Name = "Language";
				element.Id = 1025;
				// Added even without system information, in which case the value is null.
				element.Value = sysInfo?.Culture;
				group.Elements.Add(element);

				element = new Element();
				element.Name = "Time Zone";
				element.Id = 1026;
				// Read from the local machine's time zone rather than from the environment, so it
				// reflects the host running this code.
				element.Value = System.TimeZoneInfo.Local.DisplayName;
				group.Elements.Add(element);
			}
			catch (System.Exception ex)
			{
				// The group is still returned, holding the elements added before the failure.
				Logger.LogError(nameof(DeviceExtensions), nameof(GetDeviceInfoGroup), ex);
			}
			return group;
		}

		/// <summary>
		/// Returns a named group with no id assigned and no elements.
		/// </summary>
		internal static Group GetOwnerInfoGroup()
		{
			var group = new Group();
			group.Name = "Owner Info";
			return group;
		}


		/// <summary>
		/// Copies the totals straight from the storage source; with null storages the group keeps
		/// only its name and id.
		/// </summary>
		internal static Group GetPrimaryStorageGroup(IStorages storages)
		{
			var group = new Group();
			group.Name = "Internal Storage";
			group.Id = 1100;
			try
			{
				Element element = null;
				if (storages != null)
				{
					element = new Element();
					element.Name = "Total";
					element.Id = 1101;
					element.Value = storages.Total;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Free";
					element.Id = 1102;
					element.Value = storages.Free;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "InUse";
					element.Id = 1103;
					element.Value = storages.InUse;
					group.Elements.Add(element);
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogError(nameof(DeviceExtensions), nameof(GetPrimaryStorageGroup), ex);
			}
			return group;
		}

		/// <summary>
		/// Same pattern as storage: with null memory the group has a name and id but no elements.
		/// </summary>
		internal static Group GetRamGroup(IMemory memory)
		{
			var group = new Group();
			group.Name = "Internal Memory";
			group.Id = 1200;
			try
			{
				Element element = null;
				if (memory != null)
				{
					element = new Element();
					element.Name = "Total";
					element.Value = memory.Total;
					element.Id = 1201;
					group.Elements.Add(element);
					element = new Element();
					element.Name = "Free";
					element.Id = 1202;
					element.Value = memory.Free;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "InUse";
					element.Id = 1203;
					element.Value = memory.InUse;
					group.Elements.Add(element);
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogError(nameof(DeviceExtensions), nameof(GetRamGroup), ex);
			}
			return group;
		}

		/// <summary>
		/// When WLAN is not connected, the early return leaves Wifi State as the only element.
		/// </summary>
		internal static Group GetWirelessGroup(INetworkInformation network)
		{
			var group = new Group();
			group.Name = "Wireless Lan";
			group.Id = 1700;
			try
			{
				if (network != null)
				{
					var element = new Element();
					element.Name = "Wifi State";
					element.Id = 1701;
					if (network.IsWlanConnection)
					{
						element.Value = "ON";
						group.Elements.Add(element);
					}
					else
					{
						element.Value = "OFF";
						group.Elements.Add(element);
						// Disconnected: the connection details below are skipped, so the group
						// holds only the OFF element.
						return group;
					}
					element = new Element();
					element.Name = "BSSID";
					element.Id = 1702;
					// Falls back to the not-available text when there is no WLAN connection object
					// or when the SSID call returns null.
					element.Value = network.WlanConnection?.GetConnectedSsid() ?? NotAvailable;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Supplicant State";
					element.Id = 1705;
					element.Value = network.GetNetworkConnectivityLevel();
					group.Elements.Add(element);

					element = new Element();
					element.Name = "RSSI";
					element.Id = 1707;
					// Example: three signal bars give "Level 3".
					element.Value = "Level " + network.GetSignalBars().ToString();
					group.Elements.Add(element);
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogError(nameof(DeviceExtensions), nameof(GetWirelessGroup), ex);
			}
			return group;
		}

		internal static Group GetRadioInfoGroup(IRadios radios)
		{
			var group = new Group();
			group.Name = "Radio";
			group.Id = 1400;
			try
			{
				if (radios?.MobileBroadbandModem != null)
				{
					var element = new Element();
					element.Name = "Phone Number";
					element.Id = 1411;
					// Takes the first reported number; a null or empty list leaves the value null.
					element.Value = radios.MobileBroadbandModem.GetTelephoneNumbers()?.FirstOrDefault();
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Roaming";
					element.Id = 1418;
					// The ?? binds before the conditional, so a missing current network reads as
					// false and shows "No".
					element.Value = radios.MobileBroadbandModem.CurrentNetwork?.IsRoaming??false ? "Yes" : "No";
					group.Elements.Add(element);

					element = new Element();
					element.Name = "MCC";
					element.Id = 1419;
					// MCC, MNC and carrier are null when there is no current network, but their
					// elements are still added.
					element.Value = radios.MobileBroadbandModem.CurrentNetwork?.MobileCountryCode;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "MNC";
					element.Id = 1420;
					element.Value = radios.MobileBroadbandModem.CurrentNetwork?.MobileNetworkCode;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Carrier";
					element.Id = 1463;
					element.Value = radios.MobileBroadbandModem.CurrentNetwork?.ProviderName;
					group.Elements.Add(element);

				}
			}
			catch (System.Exception ex)
			{
				Logger.LogError(nameof(DeviceExtensions), nameof(GetRadioInfoGroup), ex);
			}
			return group;
		}

		/// <summary>
		/// Elements are added in id order 1501, 1503, 1502, 1504, 1506, so Percentage comes before
		/// Maximum Level.
		/// </summary>
		internal static Group GetBatteryGroup(IPower power)
		{
			var group = new Group();
			group.Name = "Battery";
			group.Id = 1500;
			try
			{
				Element element = null;
				if (power != null)
				{
					element = new Element();
					element.Name = "Current Level";
					element.Id = 1501;
					element.Value = power.CurrentLevel;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Percentage";
					element.Value = power.Percentage;
					element.Id = 1503;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Maximum Level";
					element.Value = power.MaximumLevel;
					element.Id = 1502;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Voltage";
					element.Value = power.Voltage;
					element.Id = 1504;
					group.Elements.Add(element);

					element = new Element();
					element.Name = "Status";
					element.Value = power.Status;
					element.Id = 1506;
					group.Elements.Add(element);
				}
			}
			catch (System.Exception ex)
			{
				// Unlike the other builders, this one logs only the exception message.
				Logger.LogError(nameof(DeviceExtensions), nameof(GetBatteryGroup), ex.Message);
			}
			return group;
		}
	}
}
