/*
 * Contract for a sync trigger that can be started, stopped or fired on demand, and that holds a
 * settable callback.
 */
using System.Threading.Tasks;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    public interface IRegistrationSyncTrigger
    {
        IRegistrationSyncTriggerCallback RegistrationSyncTriggerCallback { get; set; }

        void Start();

        Task TriggerSync();
        
        void Stop();
    }
}
