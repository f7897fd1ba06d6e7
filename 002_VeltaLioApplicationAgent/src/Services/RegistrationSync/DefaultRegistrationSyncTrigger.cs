using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using static VeltaLio.Diagnostics.Logger;
using Timer = System.Timers.Timer;
using VeltaLio.Utils;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    /// <summary>
    /// Provides support for triggering registration sync events.
    /// </summary>
    [SuppressMessage("Sonar rule", "cs:S101", Justification = "Ignore for now.")]
    public class DefaultRegistrationSyncTrigger : IRegistrationSyncTrigger
    {
        private readonly TimeSpan syncInterval;
        /// <summary>
        /// The single timer is reused across start and stop, so its interval carries over from the
        /// last run.
        /// </summary>
        private readonly Timer syncTimer = new Timer();

        /// <inheritdoc />
        public IRegistrationSyncTriggerCallback RegistrationSyncTriggerCallback { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRegistrationSyncTrigger" /> class.
        /// </summary>
        public DefaultRegistrationSyncTrigger()
            : this(720)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRegistrationSyncTrigger" /> class.
        /// </summary>
        /// <param name="registrationSyncIntervalMinutes">Registration sync interval.</param>
        public DefaultRegistrationSyncTrigger(int registrationSyncIntervalMinutes)
            : this(null, registrationSyncIntervalMinutes)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRegistrationSyncTrigger" /> class.
        /// </summary>
        /// <param name="registrationSyncTriggerCallback">
        /// A callback invoked after a registration sync event is triggered successfully.
        /// </param>
        /// <param name="registrationSyncIntervalMinutes">Registration sync interval.</param>
        public DefaultRegistrationSyncTrigger(
            IRegistrationSyncTriggerCallback registrationSyncTriggerCallback,
            int registrationSyncIntervalMinutes)
            : this(registrationSyncTriggerCallback, TimeSpan.FromMinutes(registrationSyncIntervalMinutes))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRegistrationSyncTrigger" /> class.
        /// </summary>
        /// <param name="registrationSyncTriggerCallback">
        /// A callback invoked after a registration sync event is triggered
        /// successfully.
        /// </param>
        /// <param name="syncInterval">The registration sync interval.</param>
        public DefaultRegistrationSyncTrigger(IRegistrationSyncTriggerCallback registrationSyncTriggerCallback, TimeSpan syncInterval)
        {
            RegistrationSyncTriggerCallback = registrationSyncTriggerCallback;
            this.syncInterval = syncInterval;
        }

        /// <summary>
        /// Start the registration sync trigger.
        /// </summary>
        public void Start()
        {
            LogEnter(nameof(DefaultRegistrationSyncTrigger), nameof(Start));
            // The first tick comes after 30 seconds whatever interval was configured; the handler
            // then switches the timer to the real interval.
            syncTimer.Interval = 30000;
            // Calling Start twice without Stop in between subscribes the handler twice, and each
            // tick would then trigger two syncs.
            syncTimer.Elapsed += SyncTimer_Elapsed;
            syncTimer.AutoReset = true;
            syncTimer.Enabled = true;
            syncTimer.Start();
            LogExit(nameof(DefaultRegistrationSyncTrigger), nameof(Start));
        }

        /// <summary>
        /// Stops the registration sync trigger.
        /// </summary>
        public void Stop()
        {
            LogEnter(nameof(DefaultRegistrationSyncTrigger), nameof(Stop));
            syncTimer.Stop();
            // Unsubscribing after stopping means a tick already in flight can still run once, but
            // no later tick will.
            syncTimer.Elapsed -= SyncTimer_Elapsed;
            LogExit(nameof(DefaultRegistrationSyncTrigger), nameof(Stop));
        }

        /// <summary>
        /// Async void is required by the timer event signature. An exception from the callback is
        /// not observed by any caller.
        /// </summary>
        private async void SyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Switching to the configured interval on every tick is harmless after the first: with
            // the default of 720 minutes the next ticks come 12 hours apart.
            syncTimer.Interval = syncInterval.TotalMilliseconds;

            LogInformation(
                nameof(DefaultRegistrationSyncTrigger),
                nameof(SyncTimer_Elapsed),
                $"Sync timer triggered. Interval : {syncInterval}");
            LogInformation(
                nameof(DefaultRegistrationSyncTrigger),
                nameof(DefaultRegistrationSyncTrigger),
                $"Sync timer triggered. Next sync up: {(DateTime.Now + syncInterval).ToUniversalTime()}");
            await TaskExtensions.SuppressContextFlow(TriggerSync());
        }

        /// <inheritdoc />
        public async Task TriggerSync()
        {
            // With no callback assigned, a trigger does nothing, so the timer may run while syncs
            // are silently skipped until a callback is set.
            if (RegistrationSyncTriggerCallback != null)
            {
                await RegistrationSyncTriggerCallback.OnRegistrationSyncTriggered();
            }
        }
    }
}
