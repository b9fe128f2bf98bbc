/*
 * Runs as a recurring background task that, on each tick, asks the job service to check all
 * translation jobs. It only does this on servers whose role is neither unknown nor replica, and
 * only while the backgroundCheck setting is on. The runner passed to the constructor schedules the
 * first run after the delay and later runs after each period. Because IsAsync is true, the async
 * run method does the work. Any exception from the check is logged as a warning and swallowed, and
 * the method returns true so the runner keeps the task scheduled.
 */
using Welvemex.TranslationManager.Core.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Sync;
using Umbraco.Web.Scheduling;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Core.Providers
{
    public class ProviderRecurringTask : RecurringTaskBase
    {
        private readonly TranslationJobService _jobService;
        private readonly IRuntimeState _runtimeState;
        private readonly ILogger _logger;

        /// <summary>
        /// delayMilliseconds is the wait before the first run and periodMilliseconds the gap
        /// between runs; the base class handles both.
        /// </summary>
        public ProviderRecurringTask(IBackgroundTaskRunner<RecurringTaskBase> runner,
            int delayMilliseconds, int periodMilliseconds,
            TranslationJobService jobService, IRuntimeState runtimeState, ILogger logger) 
            : base(runner, delayMilliseconds, periodMilliseconds)
        {
            _jobService = jobService;
            _runtimeState = runtimeState;
            _logger = logger;
        }

        public override bool IsAsync
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returning false keeps this task from running while the application shuts down.
        /// </summary>
        public override bool RunsOnShutdown {  get { return false; } }

        public override async Task<bool> PerformRunAsync(CancellationToken token)
        {
            try {
                var serverRole = GetServerRole();
                // A server whose role is not yet known is skipped but still returns true, so the
                // check is tried again on the next period.
                if (serverRole == ServerRole.Unknown)
                {
                    _logger.Debug<ProviderRecurringTask>("Does not run on servers with unknown role.");
                    return true;
                }

                // Replicas are skipped so the check is not repeated on every node that only serves
                // content.
                if (serverRole == ServerRole.Replica)
                {
                    _logger.Debug<ProviderRecurringTask>("Does not run on replica servers.");
                    return true;
                }

                // The setting defaults to true, so a missing attribute leaves the background check
                // enabled.
                var checkEnabled = Current.Configs.Translate().GetCoreAttribSetting("backgroundCheck", true);
                if(checkEnabled)
                { 
                    _logger.Debug<ProviderRecurringTask>("Running background check");
                    await _jobService.CheckAll(true);
                }
            }
            catch(Exception ex) {
                // The whole exception text, stack trace included, is logged, and control falls
                // through to return true so one failed check does not stop later runs.
                _logger.Warn<ProviderRecurringTask>("Error running Translation Manager Job Checker: {0}", ()=> ex.ToString());
            }

            return true;
        }

        public override bool PerformRun()
        {
            return base.PerformRun();
        }

        private ServerRole GetServerRole()
        {
            return _runtimeState.ServerRole;
        }
    }
}
