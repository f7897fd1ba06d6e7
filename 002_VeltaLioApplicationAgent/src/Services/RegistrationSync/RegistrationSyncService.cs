using System;
using System.Threading.Tasks;
using VeltaLio.Application.Communication.Models;
using VeltaLio.Diagnostics;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    /// <summary>
    /// Keeps the agent's enrollment in line with the hub's: each time the trigger fires, the hub's
    /// registration is compared with the agent's and, when they differ, the agent registers again
    /// with the hub's values.
    /// </summary>
    public class RegistrationSyncService : IRegistrationSyncTriggerCallback
    {
        private readonly IRegistrationInfoProvider hubProvider;
        private readonly IRegistrationInfoProvider assistProvider;
        private readonly IRegistrationSyncTrigger trigger;
        private readonly IDeviceController deviceController;

        public RegistrationSyncService(IRegistrationInfoProvider hubProvider, IRegistrationInfoProvider assistProvider, IRegistrationSyncTrigger trigger, IDeviceController deviceController)
        {
            this.hubProvider = hubProvider;
            this.assistProvider = assistProvider;
            this.trigger = trigger;
            this.deviceController = deviceController;
            trigger.RegistrationSyncTriggerCallback = this;
        }

        public void Start()
        {
            trigger.Start();
        }

        /// <summary>
        /// Runs from the trigger's timer, so every failure is logged here. Nothing is changed when
        /// either side cannot be read.
        /// </summary>
        public async Task OnRegistrationSyncTriggered()
        {
            try
            {
                var hub = await hubProvider.TryGetRegistrationInfo().SuppressContextFlow();
                if (!hub.Success || hub.Info == null)
                {
                    Logger.LogInformation(nameof(RegistrationSyncService), nameof(OnRegistrationSyncTriggered), "No registration from the hub");
                    return;
                }

                var assist = await assistProvider.TryGetRegistrationInfo().SuppressContextFlow();
                if (!assist.Success || assist.Info == null)
                {
                    Logger.LogWarning(nameof(RegistrationSyncService), nameof(OnRegistrationSyncTriggered), "No registration from the agent");
                    return;
                }

                if (IsSame(hub.Info, assist.Info))
                {
                    Logger.LogInformation(nameof(RegistrationSyncService), nameof(OnRegistrationSyncTriggered), "Registration in sync");
                    return;
                }

                Logger.LogWarning(nameof(RegistrationSyncService), nameof(OnRegistrationSyncTriggered), $"Hub and agent registration differ, registering with the hub's. Server: {hub.Info.Server}, TenantId: {hub.Info.TenantId}, EmmId: {hub.Info.EmmId}");
                var status = await deviceController.RegisterAsync(hub.Info).SuppressContextFlow();
                Logger.LogInformation(nameof(RegistrationSyncService), nameof(OnRegistrationSyncTriggered), $"RegisterAsync status: {status?.Status}");
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(RegistrationSyncService), nameof(OnRegistrationSyncTriggered), e);
            }
        }

        /// <summary>
        /// The agent reports its server without a trailing '/', so the hub's is compared the same
        /// way.
        /// </summary>
        private static bool IsSame(RegistrationInfo hub, RegistrationInfo agent)
        {
            return string.Equals((hub.Server ?? string.Empty).TrimEnd('/'), agent.Server ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(hub.TenantId ?? string.Empty, agent.TenantId ?? string.Empty)
                && string.Equals(hub.EmmId ?? string.Empty, agent.EmmId ?? string.Empty)
                && hub.DeviceOwnership == agent.DeviceOwnership;
        }
    }
}
