/*
 * Reports power level, percentage, maximum level, voltage and status, all as strings.
 */
namespace VeltaLio.Device.Sys
{
    public interface IPower
    {
        string CurrentLevel { get; }

        string Percentage { get; }

        string MaximumLevel { get; }

        string Voltage { get; }

        string Status { get; }
    }
}
