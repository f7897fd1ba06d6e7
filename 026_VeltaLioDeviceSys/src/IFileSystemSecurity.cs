/*
 * Receives a named file system entry, flagged as directory or not, through Event.
 */
namespace VeltaLio.Device.Sys
{
    public interface IFileSystemSecurity
    {
        void Event(string name, bool isdirectory);
    }
}
