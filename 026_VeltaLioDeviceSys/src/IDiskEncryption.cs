/*
 * Reports through a method call whether disk encryption is enabled.
 */
namespace VeltaLio.Device.Sys
{
    public interface IDiskEncryption
    {
        bool IsEnabled();
    }
}
