/*
 * Contract for fetching registration info: a success flag plus the info, bounded by a millisecond
 * timeout that defaults to 3000.
 */
using VeltaLio.Application.Communication.Models;
using System.Threading.Tasks;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    public interface IRegistrationInfoProvider
    {
        Task<(bool Success, RegistrationInfo Info)> TryGetRegistrationInfo(int timeoutMs = 3000);
    }
}
