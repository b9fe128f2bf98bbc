/*
 * Initialize runs its steps in a fixed order. The migration plan is executed first, then the two
 * handlers are hooked, and only then is the recurring job check queued on its own background
 * runner. Terminate shuts that runner down.
 */
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Core.Scoping;
using Umbraco.Web.Scheduling;

using Welvemex.TranslationManager.Core.Notifications;
using Welvemex.TranslationManager.Core.Persistance.Migrations;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Services;
using Welvemex.TranslationManager.Core.Tasks;

namespace Welvemex.TranslationManager.Core
{
    /// <summary>
    /// Brings the add-on up: the tables are migrated to the plan's latest state, the notification
    /// and auto-approve handlers are hooked to the service events, and the background check of
    /// submitted jobs is scheduled every scheduleCheckPeriod minutes.
    /// </summary>
    public class TranslationComponent : IComponent
    {
        private readonly IScopeProvider scopeProvider;
        private readonly IMigrationBuilder migrationBuilder;
        private readonly IRuntimeState runtimeState;
        private readonly IProfilingLogger logger;
        private readonly NotificationManager notificationManager;
        private readonly AutoApprover autoApprover;
        private readonly TranslationJobService jobService;

        /// <summary>
        /// Null until Initialize reaches the runner's creation; Terminate relies on that.
        /// </summary>
        private BackgroundTaskRunner<RecurringTaskBase> checkRunner;

        public TranslationComponent(
            IScopeProvider scopeProvider,
            IMigrationBuilder migrationBuilder,
            IRuntimeState runtimeState,
            IProfilingLogger logger,
            NotificationManager notificationManager,
            AutoApprover autoApprover,
            TranslationJobService jobService)
        {
            this.scopeProvider = scopeProvider;
            this.migrationBuilder = migrationBuilder;
            this.runtimeState = runtimeState;
            this.logger = logger;
            this.notificationManager = notificationManager;
            this.autoApprover = autoApprover;
            this.jobService = jobService;
        }

        public void Initialize()
        {
            var upgrader = new Upgrader(new TranslationMigrationPlan());
            // The upgrader brings the stored plan state up to the plan's final step before any
            // handler is hooked or any check is queued.
            upgrader.Execute(scopeProvider, migrationBuilder, logger);

            notificationManager.Register();
            autoApprover.Register();

            // The first check runs a minute after startup.
            var period = Current.Configs.Translate().GetCoreAttribSetting("scheduleCheckPeriod", 180);
            checkRunner = new BackgroundTaskRunner<RecurringTaskBase>("TranslationJobCheck", logger);
            // Both times are in milliseconds. The first delay is 60 × 1000 = 60,000. With the
            // default period of 180 minutes, the repeat is 180 × 60 × 1000 = 10,800,000, or three
            // hours.
            checkRunner.TryAdd(new ProviderRecurringTask(checkRunner, 60 * 1000, period * 60 * 1000, jobService, runtimeState, logger));
        }

        public void Terminate()
        {
            // The null check covers a Terminate call when Initialize never created the runner.
            checkRunner?.Shutdown();
        }
    }
}
