/*
 * Contract for the asynchronous handler run when a registration sync is triggered.
 */
using System.Threading.Tasks;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    public interface IRegistrationSyncTriggerCallback
    {
        Task OnRegistrationSyncTriggered();
    }
}
