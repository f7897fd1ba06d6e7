/*
 * Reports total, free and in-use storage, each exposed as a string.
 */
namespace VeltaLio.Device.Sys
{
    public interface IStorages
    {
        string Total { get; }

        string Free { get; }

        string InUse { get; }
    }
}
