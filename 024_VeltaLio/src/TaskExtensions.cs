/*
 * Shorthand for ConfigureAwait(false), so code after the await does not resume on the captured
 * synchronization context.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace VeltaLio
{
    public static class TaskExtensions
    {
        public static ConfiguredTaskAwaitable SuppressContextFlow(this Task task)
        {
            return task.ConfigureAwait(false);
        }

        public static ConfiguredTaskAwaitable<T> SuppressContextFlow<T>(this Task<T> task)
        {
            return task.ConfigureAwait(false);
        }
    }
}
