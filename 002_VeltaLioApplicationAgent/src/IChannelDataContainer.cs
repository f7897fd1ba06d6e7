/*
 * Contract for objects that take a waitable JMessage channel asynchronously and expose Lazy.
 */
using VeltaLio.Net;

using System.Threading.Tasks;

namespace VeltaLio.Application.Agent
{
    public interface IChannelDataContainer
    {
        Task SetChannelAsync(IChannelWaitable<JMessage> channel);

        void Lazy();
    }
}
