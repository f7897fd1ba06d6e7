/*
 * Abstracts a stopwatch that can be started, restarted, stopped and read in milliseconds.
 */
namespace VeltaLio.Utils
{
    public interface IStopwatch
    {
        void Start();
        void Restart();
        void Stop();
        long ElapsedMilliseconds { get; }
    }
}
