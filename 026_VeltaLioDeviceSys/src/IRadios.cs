/*
 * Groups Bluetooth, Wi-Fi and mobile broadband modem access under one object.
 */
namespace VeltaLio.Device.Sys
{
    public interface IRadios
    {
        IBluetooth Bluetooth { get; }

        IWiFi WiFi { get; }

        IMobileBroadbandModem MobileBroadbandModem { get; }
    }
}
