/*
 * Declares messages carrying a sequence and a reference sequence number, and a typed channel whose
 * send takes a timeout and returns a TData task.
 */
using System.Threading.Tasks;

namespace VeltaLio.Net
{
    public interface IWaitableMessage
    {
        int SequenceNumber { get; }
        int ReferenceSequenceNumber { get; }
    }

    public interface IChannelWaitable<TData> : IChannel<TData> where TData : IWaitableMessage
    {
        Task<TData> SendWaitAsync(TData message, int timeout);
    }
}
