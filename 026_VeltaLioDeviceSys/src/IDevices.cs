/*
 * Groups the device's hardware categories, from display adapters and monitors through power,
 * processors, radios and storage, with one accessor each.
 */
namespace VeltaLio.Device.Sys
{
    public interface IDevices
    {
        IDisplayAdapters DisplayAdapters { get; }

        IDisplayMonitors DisplayMonitors { get; }

        IKeyboards Keyboards { get; }

        INetworkAdapters NetworkAdapters { get; }

        IPower Power { get; }

        IProcessors Processors { get; }

        IRadios Radios { get; }

        IStorages Storages { get; }
    }
}
