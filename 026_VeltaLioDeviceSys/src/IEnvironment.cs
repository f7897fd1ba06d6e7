/*
 * Single entry point that gathers system, memory, network, display, user, device, reachability and
 * disk encryption information.
 */
using System;

namespace VeltaLio.Device.Sys
{
    public interface IEnvironment
    {
        ISystemInformation SystemInformation { get; }

        IMemory Memory { get; }

        INetworkInformation NetworkInformation { get; }

        IDisplayInformation DisplayInformation { get; }

		IUser User { get; }

        IDevices Devices { get; }

        DeviceReachability Reachability { get; }

        IDiskEncryption DiskEncryption { get; }
    }
}
