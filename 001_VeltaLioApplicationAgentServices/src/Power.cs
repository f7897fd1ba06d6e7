using VeltaLio.Device.Sys;
using System;
using System.Globalization;
using System.Management;
using VeltaLio.Windows.Utils.Helper;
namespace VeltaLio.Application.Agent.Services
{
    /// <seealso cref="VeltaLio.Device.Sys.IPower" />
    internal class Power : IPower
    {
        /// <summary>
        /// Filled as a side effect of the BatteryLevel initializer. Static fields initialize in
        /// textual order, so this declaration must stay above BatteryLevel or the out value would
        /// be overwritten with null.
        /// </summary>
        static string isCharged = null;

        /// <summary>
        /// The level is read once at type load and never refreshed, so every instance reports the
        /// values seen when the class was first touched.
        /// </summary>
        static string BatteryLevel = GetBatteryLevel(out isCharged);

        /// <summary>
        /// Fixed value; the level is expressed on a 0 to 100 scale.
        /// </summary>
        static string BatteryLevelMax = "100";

        static string BatteryVoltage = ManagementHelper.GetClassProperty("win32_battery", "DesignVoltage");

        /// <summary>
        /// All battery fields are read once at type initialization, so later changes in charging
        /// state are not seen.
        /// </summary>
        static string ChargingStatus = BatteryStatusInfo(ManagementHelper.GetClassProperty("win32_battery", "BatteryStatus"));

        /// <summary>
        /// Gets the current level.
        /// </summary>
        /// <value>
        /// The current level.
        /// </value>
        public string CurrentLevel => BatteryLevel;

        /// <summary>
        /// Gets the percentage.
        /// </summary>
        /// <value>
        /// The percentage.
        /// </value>
        public string Percentage => BatteryLevel + "%";

        /// <summary>
        /// Gets the maximum level.
        /// </summary>
        /// <value>
        /// The maximum level.
        /// </value>
        public string MaximumLevel => BatteryLevelMax;

        /// <summary>
        /// Gets the voltage.
        /// </summary>
        /// <value>
        /// The voltage.
        /// </value>
        public string Voltage => BatteryVoltage + " mV";

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status => ChargingStatus;

        /// <summary>
        /// Batteries the status information.
        /// </summary>
        /// <param name="batterystatus">The batterystatus.</param>
        /// <returns></returns>
        private static string BatteryStatusInfo(string batterystatus)
        {
            // The passed batterystatus argument is ignored; the status is queried again here. A
            // value that fails to parse leaves st at 0, which falls to the default case.
            int st;
            int.TryParse(ManagementHelper.GetClassProperty("win32_battery", "BatteryStatus"), out st);
            var batterystatusinfo = string.Empty;

            // Codes 1 to 11 map to fixed text. Zero, unknown codes and unparsable input all give
            // "Not Available".
            switch (st)
            {
                case 1:
                    batterystatusinfo = "The battery is discharging.";
                    break;
                case 2:
                    batterystatusinfo = "The system has access to AC so no battery is being discharged. However, the battery is not necessarily charging.";
                    break;
                case 3:
                    batterystatusinfo = "Fully Charged.";
                    break;
                case 4:
                    batterystatusinfo = "Low";
                    break;
                case 5:
                    batterystatusinfo = "Critical";
                    break;
                case 6:
                    batterystatusinfo = "Charging";
                    break;
                case 7:
                    batterystatusinfo = "Charging and High";
                    break;
                case 8:
                    batterystatusinfo = "Charging and Low";
                    break;
                case 9:
                    batterystatusinfo = "Charging and Critical";
                    break;
                case 10:
                    batterystatusinfo = "Undefined";
                    break;
                case 11:
                    batterystatusinfo = "Partially Charged";
                    break;
                default:
                    batterystatusinfo = "Not Available";
                    break;
            }


            return batterystatusinfo;
        }

        /// <summary>
        /// Gets the battery level.
        /// </summary>
        /// <param name="IsCharging">if set to <c>true</c> [is charging].</param>
        /// <returns></returns>
        private static string GetBatteryLevel(out string IsCharging)
        {
            // The level is read from the reported remaining charge. Only when that is unavailable is
            // it inferred from the status code, for example status 6 gives "40" and status 4 gives "5".
            var blevel = 0;
            // Only statuses 2 and 6 to 9 report "Charging". Every other code, including unparsable
            // input, keeps "Not Charging".
            IsCharging = "Not Charging";
            int st;
            int.TryParse(Convert.ToString(ManagementHelper.GetClassProperty("win32_battery", "BatteryStatus"), CultureInfo.InvariantCulture.NumberFormat), out st);
            switch (st)
            {
                case 1:
                    blevel = 95;
                    break;
                case 2:
                    blevel = 100;
                    IsCharging = "Charging";
                    break;
                case 3:
                    blevel = 99;
                    break;
                case 4:
                    blevel = 5;
                    break;
                case 5:
                    blevel = 10;
                    break;
                case 6:
                    blevel = 40;
                    IsCharging = "Charging";
                    break;
                case 7:
                    blevel = 60;
                    IsCharging = "Charging";
                    break;
                case 8:
                    blevel = 20;
                    IsCharging = "Charging";
                    break;
                case 9:
                    blevel = 30;
                    IsCharging = "Charging";
                    break;
                case 10:
                    blevel = 100;
                    break;
                case 11:
                    blevel = 50;
                    break;
            }

            int charge;
            if (int.TryParse(ManagementHelper.GetClassProperty("win32_battery", "EstimatedChargeRemaining"), out charge))
                blevel = charge;

            // Without a reported charge, unmatched status codes, including 0 from a failed parse,
            // leave the level at "0".
            return blevel.ToString();

        }
    }
}
