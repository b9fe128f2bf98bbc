using System.Linq;
using Umbraco.Core.Logging;
using Welvemex.TranslationManager.Core.Services;

namespace Welvemex.TranslationManager.Core.Tasks
{
    /// <summary>
    /// Approves every node of a job as soon as it is received, when the job was created with the
    /// AutoApprove option or its set has AutoApprove on. Nothing happens until Register hooks the
    /// job events.
    /// </summary>
    public class AutoApprover
    {
        private readonly TranslationJobService jobService;
        private readonly TranslationSetService setService;
        private readonly ILogger logger;

        public AutoApprover(TranslationJobService jobService, TranslationSetService setService, ILogger logger)
        {
            this.jobService = jobService;
            this.setService = setService;
            this.logger = logger;
        }

        public void Register()
        {
            TranslationJobService.Received += TranslationJobService_Received;
        }

        private void TranslationJobService_Received(TranslationEventArgs e)
        {
            if (e.Job?.Options?.AutoApprove != true && setService.GetByKey(e.Job.SetKey)?.AutoApprove != true) return;

            logger.Debug<AutoApprover>("Auto approving job {id}", e.Job.Id);
            var nodeIds = jobService.GetNodesBare(e.Job.Id).Select(x => x.Id);
            var result = jobService.Approve(e.Job, nodeIds, false, e.Job.UserId);
            if (!result.Success)
            {
                logger.Warn<AutoApprover>("Auto approve failed for job {id}: {message}", e.Job.Id, result.Exception?.Message);
            }
        }
    }
}
