/*
 * Holds a display identifier and a streaming state as a read-only pair, both fixed at
 * construction.
 */
namespace VeltaLio.Device.Tools
{
    public class StreamingEventArgs
    {
        public StreamingEventArgs(int displayId, StreamingState state)
        {
            DisplayId = displayId;
            State = state;
        }

        public int DisplayId { get; }

        public StreamingState State { get; }
    }
}
