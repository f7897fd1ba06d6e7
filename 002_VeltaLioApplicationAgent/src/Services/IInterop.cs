/*
 * Contract with a single call that ensures a GPU preference.
 */
namespace VeltaLio.Application.Agent.Services
{
    public interface IInterop
    {
        void EnsureGpuPreference();
    }
}
