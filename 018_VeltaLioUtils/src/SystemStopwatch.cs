using System.Diagnostics;

namespace VeltaLio.Utils
{
    /// <summary>
    /// .Net's system stopwatch wrapper.
    /// </summary>
    public class SystemStopwatch : IStopwatch
    {
        private readonly Stopwatch stopwatch;

        /// <summary>
        /// Constructor: Initializes a stopwatch instance.
        /// </summary>
        public SystemStopwatch()
        {
            stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Starts the stopwatch.
        /// </summary>
        public void Start()
        {
            stopwatch.Start();
        }

        /// <summary>
        /// Restarts the stopwatch.
        /// </summary>
        public void Restart()
        {
            stopwatch.Restart();
        }

        /// <summary>
        /// Stops the stopwatch.
        /// </summary>
        public void Stop()
        {
            stopwatch.Stop();
        }

        /// <summary>
        /// Gets the elapsed milliseconds from stopwatch instance.
        /// </summary>
        public long ElapsedMilliseconds => stopwatch.ElapsedMilliseconds;
    }
}
