namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// Provides access to information about the network.
    /// </summary>
    public interface INetworkInformation
    {
        /// <summary>
        /// Gets a value indicating connection is a local Wifi (WLAN), or Cellular (WWAN) connection.
        /// </summary>
        /// <value>True if WLAN, otherwise false.</value>
        bool IsWlanConnection { get; }

        /// <summary>
        /// Gets a value indicating connection is a Cellular (WWAN) connection.
        /// </summary>
        /// <value>True if WWAN, otherwise false.</value>
        bool IsWwanConnection { get; }

        /// <summary>
        /// Gets the Wlan connection.
        /// </summary>
        /// <value>The wlan connection.</value>
        IWlanConnection WlanConnection { get; }

        /// <summary>
        /// Gets the level of connectivity.
        /// </summary>
        /// <returns>The network connectivity level.</returns>
        string GetNetworkConnectivityLevel();

        /// <summary>
        /// Determines the signal strength (in "Bars") of the current network connection.
        /// </summary>
        /// <returns>Number of bar to represent signal strength.</returns>
        byte GetSignalBars();
    }
}
