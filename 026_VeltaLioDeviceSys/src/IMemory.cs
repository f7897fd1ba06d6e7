/*
 * Reports total, free and in-use memory, each exposed as a string.
 */
namespace VeltaLio.Device.Sys
{
    public interface IMemory
    {
        string Total { get; }

        string Free { get; }

        string InUse { get; }
    }
}
