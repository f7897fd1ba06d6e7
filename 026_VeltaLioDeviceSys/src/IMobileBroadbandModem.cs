/*
 * Describes a mobile broadband modem by its identity numbers and telephone numbers, along with the
 * network it is currently on and that network's registration state.
 */
using System.Collections.Generic;

namespace VeltaLio.Device.Sys
{
    public enum MobileBroadbandNetworkRegistrationState
    {
        /// <summary>
        /// None is 0, which is also the value of an unset field of this enum.
        /// </summary>
        None = 0,
        Deregistered = 1,
        Searching = 2,
        Home = 3,
        Roaming = 4,
        Partner = 5,
        Denied = 6
    }

    public interface IMobileBroadbandModem
    {
        IMobileBroadbandNetwork CurrentNetwork { get; }

        IEnumerable<string> GetTelephoneNumbers();

        string Imei { get; }

        string Imsi { get; }

        string IccId { get; }
    }

    public interface IMobileBroadbandNetwork
    {
        string MobileCountryCode { get; }

        string MobileNetworkCode { get; }

        string AccessPointName { get; }

        string ProviderName { get; }

        /// <summary>
        /// Home, Roaming and Partner are separate states here, while IsRoaming reports roaming as
        /// its own flag.
        /// </summary>
        MobileBroadbandNetworkRegistrationState RegistrationState { get; }

        bool IsRoaming { get; }
    }
}
