/*
 * Adds an Umbraco health check for submitted jobs that contain dictionary nodes. It loads each
 * such job in full and checks every property, across all nodes and groups of the job. A property
 * passes when its target has the same inner-value keys as its source, compared recursively. The
 * status counts the jobs that fail. The "clean" action overwrites each failing property's target
 * with its source and saves it.
 */
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Logging;
using Umbraco.Core.Services;
using Umbraco.Web.HealthCheck;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;

namespace Welvemex.TranslationManager.Core
{
    [HealthCheck("6C952975-0337-46A8-AC49-BC57520552F1", "Translation Manager Dictionary Check",
        Description = "Check any Dictionary Jobs for correct setup",
        Group = "Translations")]
    public class UpdateDictionaryJobCheck : HealthCheck
    {
        private readonly TranslationJobService jobService;
        private readonly TranslationNodeService nodeService;
        private readonly ILocalizedTextService textService;
        private readonly IProfilingLogger logger;

        private readonly List<HealthCheckAction> actions;

        public UpdateDictionaryJobCheck(
            ILocalizedTextService textService,
            TranslationJobService jobService,
            TranslationNodeService nodeService,
            IProfilingLogger logger)
        {
            this.textService = textService;
            this.jobService = jobService;
            this.nodeService = nodeService;
            this.logger = logger;

            // The only action. ExecuteAction ignores which action it receives.
            actions = new List<HealthCheckAction>
            {
                new HealthCheckAction("clean", Id) { Name = textService.Localize("translateHealthCheck/balancedCheck") }
            };
        }


        /// <summary>
        /// Runs the same job walk as CheckDictionaryJobs. Once a job has any dictionary node, every
        /// node's properties in that job are examined and fixed, not only the dictionary ones.
        /// </summary>
        public override HealthCheckStatus ExecuteAction(HealthCheckAction action)
        {
            foreach (var job in jobService.GetByStatus(JobStatus.Submitted))
            {
                // GetByStatus results are reloaded with Get, because the check needs each job's
                // Nodes, Groups and Properties.
                var dJob = jobService.Get(job.Id); // gets the entire job
                if (dJob.Nodes.Any(x => x.IsDictionary == true))
                {
                    BalancedNodes(dJob.Nodes);
                }
            }

            return new HealthCheckStatus(textService.Localize("translateHealthCheck/balancedClean"));
        }

        public override IEnumerable<HealthCheckStatus> GetStatus()
        {
            yield return CheckDictionaryJobs();
        }


        private HealthCheckStatus CheckDictionaryJobs()
        {
            // Counts jobs, not properties. A job with five unbalanced properties adds 1.
            var brokenJobs = 0; 

            foreach(var job in jobService.GetByStatus(JobStatus.Submitted))
            {
                var dJob = jobService.Get(job.Id); // gets the entire job
                if (dJob.Nodes.Any(x => x.IsDictionary == true))
                {
                    if (!IsBalanced(dJob.Nodes))
                    {
                        logger.Warn<UpdateDictionaryJobCheck>("Job {id} is not balanced", job.Id);
                        brokenJobs++;
                    }
                }
            }

            var status = new HealthCheckStatus(textService.Localize("translateHealthCheck/balancedTitle"));

            if (brokenJobs > 0)
            {
                status.ResultType = StatusResultType.Warning;
                status.Description = textService.Localize("translateHealthCheck/balancedFail", new string[]{ brokenJobs.ToString()});
                status.Actions = actions;
            }
            else
            {
                status.ResultType = StatusResultType.Success;
                status.Description = textService.Localize("translateHealthCheck/balancedPass");
            }

            return status;
        }

        /// <summary>
        /// Stops at the first unbalanced property, so one mismatch marks the whole job.
        /// </summary>
        private bool IsBalanced(IEnumerable<TranslationNode> nodes)
        {
            foreach (var node in nodes)
            {
                foreach (var group in node.Groups)
                {
                    foreach (var prop in group.Properties)
                    {
                        if (!IsBalanced(prop.Source, prop.Target)) return false;
                    }
                }
            }
            return true;
        }


        private void BalancedNodes(IEnumerable<TranslationNode> nodes)
        {
            foreach (var node in nodes)
            {
                foreach (var group in node.Groups)
                {
                    foreach (var prop in group.Properties)
                    {
                        if (!IsBalanced(prop.Source, prop.Target))
                        {
                            // The target is replaced by the source value, which drops any
                            // translated content in that property, and is then saved on its own.
                            prop.Target = prop.Source;
                            nodeService.SaveProperty(prop);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two values balance when they have the same number of inner values, and each source key
        /// has a target inner value that balances recursively. Example: source keys {a, b} and
        /// target keys {a, c} have equal counts of 2, but b is not found, so the result is false.
        /// Values with no inner values always balance, whatever their content.
        /// </summary>
        private bool IsBalanced(TranslationValue source, TranslationValue target)
        {
            if (source.InnerValues.Count() != target.InnerValues.Count())
            {
                return false;
            }

            foreach (var s in source.InnerValues)
            {
                var targetInner = target.GetInnerValue(s.Key);
                if (targetInner == null) return false;
                if (!IsBalanced(s.Value, targetInner)) return false;
            }

            return true;
        }
    }
}
