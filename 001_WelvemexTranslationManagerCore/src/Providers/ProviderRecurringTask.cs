using Welvemex.TranslationManager.Core.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Umbraco.Core.ObjectResolution;
using Umbraco.Core.Sync;
using Umbraco.Web.Scheduling;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Core.Providers
{
    /// <summary>
    /// Recurring background check of open translation jobs, run by Umbraco's background task
    /// runner. The delay and period come from the caller.
    /// </summary>
    public class ProviderRecurringTask : RecurringTaskBase
    {
        private readonly TranslationJobService _jobService;

        public ProviderRecurringTask(IBackgroundTaskRunner<RecurringTaskBase> runner,
            int delayMilliseconds, int periodMilliseconds) 
            : base(runner, delayMilliseconds, periodMilliseconds)
        {
            _jobService = TranslationManagerContext.Current.JobService;
        }

        public override bool IsAsync
        {
            get
            {
                return true;
            }
        }

        public override bool RunsOnShutdown {  get { return false; } }

        /// <summary>
        /// Servers with an unknown role and replica servers skip the check. Errors are logged, not
        /// rethrown, and true is always returned so the runner keeps repeating the task.
        /// </summary>
        public override async Task<bool> PerformRunAsync(CancellationToken token)
        {
            try {
                var serverRole = GetServerRole();
                if (serverRole == ServerRole.Unknown)
                {
                    LogHelper.Debug<ProviderRecurringTask>("Does not run on servers with unknown role.");
                    return true;
                }

                if (serverRole == ServerRole.Replica)
                {
                    LogHelper.Debug<ProviderRecurringTask>("Does not run on replica servers.");
                    return true;
                }

                // Read on every run, so a changed backgroundCheck setting takes effect at the next
                // period.
                var checkEnabled = TranslateConfigHelper.GetCoreAttribSetting("backgroundCheck", true);
                if(checkEnabled)
                { 
                    LogHelper.Debug<ProviderRecurringTask>("Running background check");
                    await _jobService.CheckAllJobs(true);
                }
            }
            catch(Exception ex) {
                LogHelper.Warn<ProviderRecurringTask>("Error running Translation Manager Job Checker: {0}", ()=> ex.ToString());
            }

            return true;
        }

        public override bool PerformRun()
        {
            return base.PerformRun();
        }

        private ServerRole GetServerRole()
        {
            // A registrar that does not implement IServerRegistrar2 cannot report a role. It is
            // treated as Unknown, so the task does nothing on that server.
            var current = ServerRegistrarResolver.Current.Registrar;
            var registrar2 = current as IServerRegistrar2;
            return registrar2 == null ? ServerRole.Unknown: registrar2.GetCurrentServerRole();
        }
    }
}
