/*
 * Manages translation jobs through their lifecycle: creating them from translation nodes,
 * submitting them to a translation provider, checking for returned translations, approving them
 * into content or dictionary items, and archiving, cancelling or removing them. Jobs are stored
 * through the job repository and linked to their nodes by job-node pairs. Node reads and writes
 * are delegated to the node service, and status changes are recorded through the audit service. At
 * each stage a static event is raised, and the events raised before submission, approval and
 * publishing can cancel the operation. Statuses move through the ordered JobStatus and NodeStatus
 * values, and several steps compare those values numerically.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using HtmlAgilityPack;

using Umbraco.Core;
using Umbraco.Core.Events;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Membership;
using Umbraco.Core.Scoping;

using Welvemex.TranslationManager.Core.Licencing;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;
using Welvemex.TranslationManager.Core.Persistance.Repositories;
using Welvemex.TranslationManager.Core.Providers;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// Builds on the keyed base service, which provides the basic save, get and delete of job
    /// records and the scope provider and logger used here.
    /// </summary>
    public class TranslationJobService : TranslationServiceKeyBase<TranslationJob>
    {
        /// <summary>
        /// Records job status changes on the job's audit trail, always as user -1 in this class.
        /// </summary>
        private readonly TranslationAuditService auditService;
        private readonly TranslationLicenceService licenceService;
        private readonly TranslationRelationService relationService;
        private readonly TranslationNodeService nodeService;
        private readonly TranslationSetService setService;

        /// <summary>
        /// Kept as the job-specific repository interface, alongside the base class's copy, so that
        /// pair, culture, status, user and provider queries can be called directly.
        /// </summary>
        private readonly ITranslationJobRepository jobRepository;
        /// <summary>
        /// Looked up by each job's ProviderKey whenever a job is submitted, checked, cancelled or
        /// removed.
        /// </summary>
        private readonly TranslationProviderCollection translationProviders;

        #region Events
        /// <summary>
        /// Events are static, so every handler attached here hears about jobs from every instance
        /// of the service.
        /// </summary>
        public static event TranslationEventHandler Submitting;
        public static event TranslationEventHandler Submitted;

        public static event TranslationEventHandler Received;

        public static event TranslationEventHandler Approving;
        public static event TranslationEventHandler Approved;

        public static event TranslationEventHandler Publishing;
        public static event TranslationEventHandler Published;

        public static event TranslationEventHandler BulkStarting;
        public static event TranslationEventHandler BulkEnding;

        public static event TranslationStatusEventHandler ResetJob;

        public static event TranslationPartialEventHandler PartialApproved;

        /// <summary>
        /// Returns false when any handler set Cancel on the args, and the calling operation then
        /// stops before doing its work.
        /// </summary>
        internal static bool fireSubmitting(TranslationEventArgs e)
        {
            Submitting?.Invoke(e);
            return !e.Cancel;
        }

        internal static void fireSubmitted(TranslationEventArgs e)
        {
            Submitted?.Invoke(e);
        }

        internal static void fireReceived(TranslationEventArgs e)
        {
            Received?.Invoke(e);
        }

        internal static bool fireApproving(TranslationEventArgs e)
        {
            Approving?.Invoke(e);
            return !e.Cancel;
        }

        internal static void fireApproved(TranslationEventArgs e)
        {
            Approved?.Invoke(e);
        }

        internal static bool firePublishing(TranslationEventArgs e)
        {
            Publishing?.Invoke(e);
            return !e.Cancel;
        }

        internal static void firePublished(TranslationEventArgs e)
        {
            Published?.Invoke(e);
        }

        /// <summary>
        /// Raised after each batch of nodes is processed by Progress, whether or not the job's
        /// overall status is then recalculated.
        /// </summary>
        internal static void firePartialApprove(TranslationPartialEventArgs e)
        {
            PartialApproved?.Invoke(e);
        }

        /// <summary>
        /// BulkStarting and BulkEnding bracket a bulk CheckAll run and carry no job, only null.
        /// </summary>
        internal static void fireBulkStarting(TranslationEventArgs e)
        {
            BulkStarting?.Invoke(e);
        }

        internal static void fireBulkEnding(TranslationEventArgs e)
        {
            BulkEnding?.Invoke(e);
        }

        /// <summary>
        /// Carries the job together with the status it had before ResetStatus ran, even when the
        /// reset left the status unchanged.
        /// </summary>
        internal static void fireResetJob(TranslationStatusEventArgs e)
        {
            ResetJob?.Invoke(e);
        }
        #endregion

        public TranslationJobService(
            IScopeProvider scopeProvider,
            ITranslationJobRepository jobRepository,
            TranslationNodeService nodeService,
            TranslationSetService setService,
            TranslationRelationService relationService,
            TranslationProviderCollection translationProviders,
            TranslationAuditService auditService,
            ILogger logger,
            TranslationLicenceService licenceService)
            : base(scopeProvider, jobRepository, logger)
        {
            this.licenceService = licenceService;
            this.relationService = relationService;
            this.jobRepository = jobRepository;
            this.nodeService = nodeService;
            this.setService = setService;
            this.auditService = auditService;
            this.translationProviders = translationProviders;
        }

        /// <summary>
        /// By default saving a job also rewrites its node pairs, so callers that only change job
        /// fields use the two-argument overload with false.
        /// </summary>
        public override TranslationJob Save(TranslationJob item)
        {
            return Save(item, true);
        }

        /// <summary>
        /// The job record is saved first so that a new job has an Id for its node pairs. The pairs
        /// are then written in their own auto-completing scope, and the job is re-read through Get.
        /// The returned object is therefore a fresh instance with its nodes and open-sibling flags
        /// loaded, not the one passed in. Null Nodes skip the pair update without an error.
        /// </summary>
        public TranslationJob Save(TranslationJob item, bool updateNodes)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            var saved = base.Save(item);
            if (updateNodes && item.Nodes != null)
            {
                using (var scope = scopeProvider.CreateScope(autoComplete: true))
                {
                    jobRepository.SaveNodes(saved.Id, item.Nodes);
                }
            }

            return Get(saved.Id);
        }

        /// <summary>
        /// Only nodes whose status differs from the target are saved, so calling this twice with
        /// the same status writes nothing the second time.
        /// </summary>
        public void UpdateNodes(TranslationJob item, NodeStatus status)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            if (item.Nodes == null)
                throw new ArgumentNullException(nameof(item), "No nodes in Job");

            foreach (var node in item.Nodes)
            {
                if (node.Status != status)
                {
                    node.Status = status;
                    nodeService.Save(node);
                }
            }
        }

        /// <summary>
        /// An id of 0 is rejected. The job's node pairs are removed in their own completed scope
        /// before the base delete removes the job record.
        /// </summary>
        public override void Delete(int id)
        {
            if (id == 0)
                throw new ArgumentOutOfRangeException(nameof(id));

            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                jobRepository.DeletePairsForJob(id);
            }

            base.Delete(id);
        }

        /// <summary>
        /// Unlike GetBase, this attaches the job's nodes and flags those that share a master node
        /// with open nodes in the target culture. A null job from the base get passes through
        /// unchanged.
        /// </summary>
        public override TranslationJob Get(int id)
        {
            var job = base.Get(id);
            return LoadJobNodes(job);
        }

        public TranslationJob GetBase(int id)
        {
            return base.Get(id);
        }

        /// <summary>
        /// Nodes are attached lazily, as the returned sequence is enumerated.
        /// </summary>
        public override IEnumerable<TranslationJob> GetAll(params int[] ids)
        {
            var jobs = base.GetAll(ids);
            return LoadJobNodes(jobs);
        }

        public IEnumerable<TranslationJob> GetByCultureId(string cultureName)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var jobs = jobRepository.GetByCulture(cultureName);
                return LoadJobNodes(jobs);
            }
        }

        public IEnumerable<TranslationJob> GetByCultureAndStatus(string cultureName, JobStatus status)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var jobs = jobRepository.GetByCultureAndStatus(cultureName, status);
                return LoadJobNodes(jobs);
            }
        }

        /// <summary>
        /// This paged overload returns jobs without nodes or node counts, unlike the
        /// status-filtered pages, which fill NodeCount.
        /// </summary>
        public PagedResult<TranslationJob> GetByCultureId(string cultureName, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.GetByCulture(cultureName, page, pageSize);
            }
        }

        /// <summary>
        /// The min and max statuses bound a range. Each job on the page gets its NodeCount from a
        /// separate repository query.
        /// </summary>
        public PagedResult<TranslationJob> GetByCultureId(string cultureName, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var results = jobRepository.GetByCultureAndStatus(cultureName, minStatus, maxStatus, page, pageSize);
                results.Items = LoadNodeCounts(results.Items);
                return results;
            }
        }

        public PagedResult<TranslationJob> GetArchivedByCulture(string cultureName, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var results = jobRepository.GetArvhivedByCulture(cultureName, page, pageSize);
                results.Items = LoadNodeCounts(results.Items);
                return results;
            }
        }


        /// <summary>
        /// Returns null, not an empty page, when the content item has no translation nodes, so
        /// callers must check for null.
        /// </summary>
        public PagedResult<TranslationJob> GetJobByContentId(int contentId, int page, int pageSize = Translate.PageSize)
        {
            
            var nodeIds = nodeService.GetByMasterId(contentId).Select(x => x.Id).ToArray();
            if (nodeIds.Length == 0)
            {
                return null;
            }

            return GetJobsByNodeIds(page, pageSize, nodeIds);
        }


        public PagedResult<TranslationJob> GetJobsByNodeIds(int page, int pageSize, params int[] nodeIds)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.GetJobsByNodeIds(page, pageSize, nodeIds);
            }
        }

        public TranslationJob GetJobByNodeId(int nodeId)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.GetJobByNodeId(nodeId);
            }
        }

        public IEnumerable<TranslationJob> GetJobsInGroup(string groupId)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.GetJobsInGroup(groupId);
            }
        }

        public PagedResult<TranslationJob> GetByUser(int userId, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var results = jobRepository.GetByUser(userId, page, pageSize);
                results.Items = LoadNodeCounts(results.Items);
                return results;
            }
        }

        public PagedResult<TranslationJob> GetByUserAndStatus(int userId, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var results = jobRepository.GetByUserAndStatus(userId, minStatus, maxStatus, page, pageSize);
                results.Items = LoadNodeCounts(results.Items);
                return results;
            }
        }

        public PagedResult<TranslationJob> GetByUserCultureAndStatus(int userId, string cultureName, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var results = jobRepository.GetByUserCultureAndStatus(userId, cultureName, minStatus, maxStatus, page, pageSize);
                results.Items = LoadNodeCounts(results.Items);
                return results;
            }
        }

        /// <summary>
        /// Mutates and returns the same job instance, replacing any existing Nodes list with the
        /// nodes stored for the job.
        /// </summary>
        public TranslationJob LoadJobNodes(TranslationJob job)
        {
            if (job == null) return job;

            job.Nodes = GetNodes(job.Id).ToList();
            MarkOpenSiblings(job);

            return job;
        }

        /// <summary>
        /// An iterator, so each job's nodes are loaded only when that job is reached during
        /// enumeration.
        /// </summary>
        public IEnumerable<TranslationJob> LoadJobNodes(IEnumerable<TranslationJob> jobs)
        {
            foreach(var job in jobs)
            {
                yield return LoadJobNodes(job);
            }
        }


        /// <summary>
        /// Materialises the jobs into a list first, so the counts set inside the scope stay on the
        /// objects returned. This costs one count query per job.
        /// </summary>
        public IEnumerable<TranslationJob> LoadNodeCounts(IEnumerable<TranslationJob> jobs)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var results = jobs.ToList();

                foreach(var job in results)
                {
                    job.NodeCount = jobRepository.GetJobNodeCount(job.Id);
                }

                return results;
            }
        }

        /// <summary>
        /// Resolves the node ids from the job's pairs, then pages over those nodes through the node
        /// service.
        /// </summary>
        public PagedResult<TranslationNode> GetJobNodes(int jobId, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var nodeIds = jobRepository.GetNodePairs(jobId)
                                            .Select(x => x.NodeId)
                                            .ToArray();

                return nodeService.GetAllPages(page, pageSize, nodeIds);
            }
        }

        public IEnumerable<TranslationNode> UpdateNodePermissions(List<TranslationNode> nodes, IUser user)
        {
            return nodeService.UpdateNodePermissions(nodes, user);
        }

        /// <summary>
        /// Requested ids that are not paired with this job are dropped silently. For example, ids 4
        /// and 9 against a job holding nodes 4 and 5 load only node 4, and no matches gives an
        /// empty sequence.
        /// </summary>
        public IEnumerable<TranslationNode> LoadSelectedNodes(int jobId, params int[] ids)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var nodeIds = jobRepository.GetNodePairs(jobId)
                                            .Where(x => ids.Contains(x.NodeId))
                                            .Select(x => x.NodeId)
                                            .ToArray();

                if (nodeIds.Length > 0)
                {
                    return nodeService.GetAll(nodeIds);
                }

                return Enumerable.Empty<TranslationNode>();
            }
        }

        public IEnumerable<TranslationNode> GetNodes(int jobId)
        {
            return nodeService.GetByJobId(jobId, true, false);
        }

        public IEnumerable<TranslationNode> GetNodesBasic(int jobId)
        {
            return nodeService.GetByJobId(jobId, true, false);
        }

        /// <summary>
        /// Differs from GetNodes only in the first flag passed to GetByJobId.
        /// </summary>
        public IEnumerable<TranslationNode> GetNodesBare(int jobId)
        {
            return nodeService.GetByJobId(jobId, false, false);
        }
        

        public IEnumerable<TranslationJob> GetByStatus(JobStatus status)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.GetByStatus(status);
            }
        }

        public IEnumerable<TranslationJob> GetByStatusRange(JobStatus min, JobStatus max)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.GetByStatus(min, max);
            }
        }

        public PagedResult<TranslationJob> GetByStatusRange(JobStatus minStatus, JobStatus maxStatus, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var results = jobRepository.GetByStatus(minStatus, maxStatus, page, pageSize);
                results.Items = LoadNodeCounts(results.Items);
                return results;
            }
        }

        public PagedResult<TranslationJob> Find(string query, int page, int pageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.Find(query, page, pageSize);
            }
        }


        /// <summary>
        /// Open nodes for the target culture are fetched once, and each job node is compared
        /// against all of them by MasterNodeId. The flag is only ever set to true here, never
        /// cleared.
        /// </summary>
        private void MarkOpenSiblings(TranslationJob job)
        {
            var openNodes = nodeService.GetOpenNodes(job.TargetCulture.Name);

            foreach (var node in job.Nodes)
            {
                if (openNodes.Any( x => x.MasterNodeId == node.MasterNodeId))
                {
                    node.HasOpenSiblings = true;
                }
            }
        }


        /// <summary>
        /// Active means the Submitted to Received status range. The page size is fixed at 10 and
        /// does not use Translate.PageSize.
        /// </summary>
        public PagedResult<TranslationJob> GetActiveJobsByProvider(Guid key, string cultureName, int page)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.GetByProvider(key, cultureName, JobStatus.Submitted, JobStatus.Received, page, 10);
            }
        }

        public PagedResult<TranslationJob> GetActiveJobsByProvider(Guid key, int page)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return jobRepository.GetByProvider(key, JobStatus.Submitted, JobStatus.Received, page, 10);
            }
        }

        public TranslationJob CreateJob(string name, IEnumerable<TranslationNode> nodes, ITranslationProvider provider, object providerOptions, int userId, JobOptions jobOptions)
        {
            return CreateJob(name, nodes, provider, providerOptions, userId, jobOptions, string.Empty);
        }
        /// <summary>
        /// The nodes must be non-null, unique by Id, and all from one translation set and one
        /// culture. An empty list fails the set check with ArgumentNullException. The source
        /// culture comes from the set and the target culture from the nodes.
        /// </summary>
        public TranslationJob CreateJob(string name, IEnumerable<TranslationNode> nodes, ITranslationProvider provider, object providerOptions, int userId, JobOptions jobOptions, string groupId)
        {
            if (nodes == null)
                throw new ArgumentNullException(nameof(nodes));

            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            // For example, node ids 5, 5 and 7 give a count of 3 against 2 distinct ids, and the
            // error names the first duplicated node's target.
            if (nodes.Count() != nodes.DistinctBy(x => x.Id).Count())
            {
                var dupe = nodes.GroupBy(x => x.Id)
                    .Where(g => g.Count() > 1).Select(x => x.First())
                    .Select(x => new { name = x.TargetNodeName, id = x.TargetNodeId })
                    .FirstOrDefault();

                throw new ArgumentException($"Cannot create job with duplicate nodes: {dupe.name} ({dupe.id}) " + "(appears to have multiple source nodes)", nameof(nodes));
            }

            var sets = nodes.Select(x => x.SetKey).Distinct().ToList();
            if (sets == null || sets.Count == 0)
                throw new ArgumentNullException(nameof(nodes), "No translation set found");

            if (sets.Count > 1)
                throw new ArgumentException("Nodes can only be from one translation set");

            var cultures = nodes.Select(x => x.Culture.Name).Distinct().ToList();
            if (cultures == null || cultures.Count == 0)
                throw new ArgumentNullException(nameof(nodes), "Not Cultures found");

            if (cultures.Count > 1 )
                throw new ArgumentException($"Job cannot contain multiple cultures");
            
            var setKey = sets.FirstOrDefault();
            var set = setService.GetByKey(setKey);
            if (set == null)
                throw new ArgumentException("Translation set cannot be found");

            // Builds the target culture from the single culture name shared by all nodes.
            var jobCulture = CultureInfo.GetCultureInfo(cultures.FirstOrDefault()).ToCultureInfoView();

            var options = string.Empty;
            if (providerOptions != null)
            {
                options = providerOptions.ToString();
            }

            logger.Debug<TranslationJobService>("Creating Job : {name} {sourceCulture} to {targetCulture} {provider} {nodes}",
                name, set.Culture.Name, jobCulture.Name, provider.Name, nodes.Count());

            var job = new TranslationJob
            {
                Name = name,
                Nodes = nodes.ToList(),

                SourceCulture = set.Culture,
                TargetCulture = jobCulture,

                Status = JobStatus.Created,

                ProviderKey = provider.Key,
                ProviderName = provider.Name,
                ProviderProperties = options,

                SetKey = set.Key,
                UserId = userId,

                Options = jobOptions,
                GroupId = groupId
            };

            // set the nodes status 'InProgress'
            foreach (var node in nodes)
            {
                // Each node is saved with the flag set to false, before the job exists. The job's
                // own Save below then writes the job-node pairs and returns the reloaded job.
                node.Status = NodeStatus.InProgress;
                nodeService.Save(node, false);
            }

            logger.Debug<TranslationJobService>("Saving the Job {jobId}", job.Id);
            return this.Save(job);
        }

        /// <summary>
        /// Runs in this order: provider lookup, the cancellable Submitting event, provider
        /// submission, then timestamp and status handling. Failures return a failed attempt with
        /// the job, or with the provider's result, carrying status Error. That Error status is set
        /// in memory and is not saved by this method.
        /// </summary>
        public async Task<Attempt<TranslationJob>> SubmitJob(TranslationJob job)
        {
            var provider = translationProviders.GetProvider(job.ProviderKey);

            if (provider == null)
                return Attempt.Fail<TranslationJob>(job, new Exception("Cannot find provider"));

            if (!fireSubmitting(new TranslationEventArgs(job)))
            {
                logger.Debug<TranslationJobService>("Submit Halted by a delegate function (submitting event cancelled)");
                return Attempt.Fail<TranslationJob>(job, new Exception("Submission canclled by delegate"));
            }

            logger.Debug<TranslationJobService>("Submitting Job to provider {0}", provider.Name);

            // submit it to the provicer.
            var submitted = await provider.Submit(job);
            if (submitted)
            {
                logger.Debug<TranslationJobService>("Job Returned by Provider {0}", submitted.Result.Status);

                // The submission time is stored in UTC. A provider that finishes immediately can
                // return Received, and then the nodes move straight to Reviewing.
                submitted.Result.Submitted = DateTime.Now.ToUniversalTime();
                if (submitted.Result.Status == JobStatus.Received)
                {
                    submitted.Result.Received = DateTime.Now.ToUniversalTime();
                    UpdateNodes(submitted.Result, NodeStatus.Reviewing);
                }
                else if (submitted.Result.Status == JobStatus.Created)
                {
                    // A job the provider left at Created is advanced to Submitted, so that
                    // CheckAll, which only looks at Submitted jobs, will poll it later.
                    submitted.Result.Status = JobStatus.Submitted;
                }

                // Saved with updateNodes false because the pairs are unchanged and any node status
                // changes were already saved by UpdateNodes.
                this.Save(submitted.Result, false);

                fireSubmitted(new TranslationEventArgs(job));
                if (submitted.Result.Status == JobStatus.Received)
                {
                    fireReceived(new TranslationEventArgs(job));
                }

                return Attempt.Succeed(job);
            }

            // A failed attempt can still carry a job. In that case the job is marked Error and the
            // provider's attempt is returned as-is.
            if (submitted.Result != null)
            {
                logger.Debug<TranslationJobService>("Provider returned no result");
                submitted.Result.Status = JobStatus.Error;
                return submitted;
            }

            logger.Debug<TranslationJobService>("Provider {name} returned error {message}", provider.Name, submitted.Exception.Message);
            job.Status = JobStatus.Error;
            return Attempt.Fail<TranslationJob>(job, submitted.Exception);
        }

        public async Task<Attempt<IEnumerable<TranslationJob>>> SubmitGroup(string groupId)
        {
            var jobs = GetJobsInGroup(groupId);
            return await this.SubmitGroup(jobs);
        } 

        /// <summary>
        /// The provider is taken from the first job's key, and only grouped providers submit here.
        /// With any other provider the jobs are returned as a success without being submitted. On a
        /// successful grouped submission each returned job gets a UTC Submitted time and is saved
        /// without its node pairs.
        /// </summary>
        public async Task<Attempt<IEnumerable<TranslationJob>>> SubmitGroup(IEnumerable<TranslationJob> jobs)
        {
            var providerKey = jobs.Select(x => x.ProviderKey).FirstOrDefault();
            var provider = translationProviders.GetProvider(providerKey);

            if (provider == null)
                return Attempt.Fail(jobs, new Exception("cannot find provider"));

            if (provider is IGroupedTranslationProvider)
            {
                var submitted = await ((IGroupedTranslationProvider)provider).Submit(jobs);
                if (submitted.Success)
                {
                    foreach(var job in submitted.Result)
                    {
                        job.Submitted = DateTime.Now.ToUniversalTime();
                        Save(job, false);
                    }
                }
                return submitted;
            }

            return Attempt.Succeed(jobs);
        }

        /// <summary>
        /// go through all the jobs (that need it) and updates the translation status
        /// </summary>
        public async Task<Attempt<int>> CheckAll(bool bulk = false)
        {
            var changes = 0;

            // Only jobs in status Submitted are polled. Having none is reported as a failed
            // attempt with 0, not as success.
            var submittedJobs =  GetByStatus(JobStatus.Submitted).ToList();
            if (submittedJobs == null || submittedJobs.Count == 0)
                return Attempt.Fail(0, new Exception("No Jobs Found"));

            if (bulk)
            {
                fireBulkStarting(new TranslationEventArgs(null));
            }
            

            foreach(var job in submittedJobs)
            {
                // Reloaded through Get so the job has its nodes, which UpdateJobAndNodeStatus
                // walks over.
                var fullJob = Get(job.Id);
                // The count rises only for jobs whose provider check succeeded. Failed checks are
                // skipped without stopping the loop.
                var result = await this.CheckJob(fullJob);
                if (result)
                {
                    changes++;
                }
            }

            if (bulk)
            {
                fireBulkEnding(new TranslationEventArgs(null));
            }

            return Attempt.Succeed(changes);
        }

        public async Task<Attempt<int>> CheckJob(int id)
        {
            // GetBase returns null for an unknown id, and LoadJobNodes passes that null through to
            // the check below.
            var job = LoadJobNodes(GetBase(id));
            if (job == null )
                return Attempt.Fail(-1, new Exception("Invalid Job Id"));

            return await CheckJob(job);
        }

        /// <summary>
        /// On success the provider's returned job has its statuses recalculated from node values
        /// and is saved. Received is raised only when the passed-in job's status changed into the
        /// range from Received up to but not including Reviewing. On failure, a job strictly
        /// between Created and Compolete still has its statuses recalculated from the values it
        /// already holds before -1 is returned.
        /// </summary>
        public async Task<Attempt<int>> CheckJob(TranslationJob job)
        {
            var provider = translationProviders.GetProvider(job.ProviderKey);
            if (provider == null)
                return Attempt.Fail(-1, new Exception("Provider not found"));

            var oldStatus = job.Status;

            logger.Debug<TranslationJobService>("Checking Single Job {0}", job.Id);

            var checkedJob = await provider.Check(job);
            if (checkedJob.Success)
            {
                logger.Debug<TranslationJobService>("Job has been Updated {status}", job.Status);

                checkedJob.Result.Received = DateTime.Now.ToUniversalTime();
                UpdateJobAndNodeStatus(checkedJob.Result);
                if (job.Status != oldStatus && job.Status >= JobStatus.Received && job.Status < JobStatus.Reviewing)
                {
                    fireReceived(new TranslationEventArgs(job));
                }

                return Attempt.Succeed(1);
            }

            if (job.Status > JobStatus.Created && job.Status < JobStatus.Compolete)
            {
                UpdateJobAndNodeStatus(job);
            }

            return Attempt.Fail(-1, checkedJob.Exception);
        }

        /// <summary>
        /// A job handed back by a provider that translates in the back office: as when a check
        /// finds changes, the statuses follow the translated values, and the return is when the
        /// job is received: a job left in the received range raises Received.
        /// </summary>
        public Attempt<TranslationJob> ReturnJob(TranslationJob job)
        {
            // Statuses are recalculated and saved. This relies on job.Nodes being loaded, because
            // UpdateJobAndNodeStatus iterates it.
            UpdateJobAndNodeStatus(job);
            if (job.Status >= JobStatus.Received && job.Status < JobStatus.Reviewing)
            {
                fireReceived(new TranslationEventArgs(job));
            }

            return Attempt.Succeed(job);
        }

        /// <summary>
        /// Only Submitted or Received are accepted, and a job is only ever moved down. For example,
        /// an Accepted job reset to Received becomes Received with its nodes set to Reviewing,
        /// while a job already at or below the target keeps its status and nodes. ResetJob is
        /// raised in either case.
        /// </summary>
        public JobStatus ResetStatus(TranslationJob job, JobStatus status)
        {
            switch (status)
            {
                case JobStatus.Submitted:
                case JobStatus.Received:

                    var oldStatus = job.Status;

                    if (job.Status > status)
                    {
                        logger.Debug<TranslationJobService>("Resetting Job Status: {from} {to}", job.Status, status);

                        job.Status = status;
                        this.Save(job, false);

                        // update the nodes on the job.
                        var nodeStatus = status == JobStatus.Received ? NodeStatus.Reviewing : NodeStatus.WorkingItem;
                        this.UpdateNodes(job, nodeStatus);
                    }

                    fireResetJob(new TranslationStatusEventArgs(job, oldStatus));

                    return job.Status;

                default:
                    throw new ArgumentException("Can only reset to submitted or received", nameof(status));
            }
        }

        public Attempt<TranslationJob> Approve(TranslationJob job, IEnumerable<int> nodeIds, bool publish, int userId)
        {
            // Approving always recalculates the job status afterwards and raises Approved, and
            // Published too when publishing.
            return Progress(job, nodeIds, publish,approve: true, checkProgress: true, userId);
        }

        /// <summary>
        /// The requested ids are narrowed to nodes actually paired with the job. When none match,
        /// the call fails before any events are raised.
        /// </summary>
        public Attempt<TranslationJob> Progress(TranslationJob job, IEnumerable<int> nodeIds, bool publish, bool approve, bool checkProgress, int userId)
        {
            var nodes = LoadSelectedNodes(job.Id, nodeIds.ToArray());
            if (nodes == null || !nodes.Any())
            {
                return Attempt.Fail(job, new Exception("No Nodes to process"));
            }

            return Progress(job, nodes, publish, approve, checkProgress, userId);
        }

        /// <summary>
        /// The Approving event, and Publishing when publish is set, can stop the process before any
        /// node changes. Permissions are then ensured for the whole batch, and each node writes its
        /// translated values into content or a dictionary item.
        /// </summary>
        public Attempt<TranslationJob> Progress(TranslationJob job, IEnumerable<TranslationNode> nodes, bool publish, bool approve, bool checkProgress, int userId)
        {
            if (!fireApproving(new TranslationEventArgs(job, publish)))
            {
                return Attempt.Fail(job, new Exception("Delegate stopped approval"));
            }

            if (publish)
            {
                if (!firePublishing(new TranslationEventArgs(job, publish)))
                {
                    return Attempt.Fail(job, new Exception("Delegate stopped publish"));
                }
            }

            nodeService.EnsurePermissions(nodes, userId, publish);

            logger.Debug<TranslationJobService>("Approving Job {id}", job.Id);
            foreach (var node in nodes)
            {
                logger.Debug<TranslationJobService>("Approving Node: {id}", node.Id);
                if (!node.IsDictionary)
                {
                    var noVersions = false;
                    // When the target node is the master node itself, the content is processed
                    // with the versions flag off and the target culture name passed in. Otherwise
                    // the flag is on and no culture is passed.
                    if (node.TargetNodeId == node.MasterNodeId)
                    {
                        noVersions = true;
                    }

                    var content = nodeService.SetContentFromTranslation(node, job.SourceCulture);

                    // A node whose content could not be built is left at its current status, so a
                    // later CheckAndUpdateJobStatus keeps the job in Reviewing.
                    if (content != null)
                    {
                        nodeService.ProcessContent(content, publish, userId, !noVersions, noVersions ? job.TargetCulture.Name : null);

                        // Content nodes are marked Approved only when approve is set. Dictionary
                        // nodes below are marked Approved whenever their value is set, regardless
                        // of the approve flag.
                        if (approve)
                        {
                            node.Status = NodeStatus.Approved;
                            nodeService.Save(node, false);
                        }
                    }                    
                }
                else
                {
                    var dictionary = nodeService.SetDictionaryValueFromTranslation(node, node.Culture);
                    if(dictionary.Success)
                    {
                        node.Status = NodeStatus.Approved;
                        nodeService.Save(node, false);
                    }
                }
            }

            firePartialApprove(new TranslationPartialEventArgs(job, nodes, publish, userId));

            // With checkProgress false, the job status and the Approved and Published events are
            // left to a later call.
            if (checkProgress)
            {
                CheckAndUpdateJobStatus(job);
                fireApproved(new TranslationEventArgs(job, publish));

                if (publish)
                {
                    firePublished(new TranslationEventArgs(job, publish));
                }
            }

            return Attempt.Succeed(job);
        }

        /// <summary>
        /// Reloads every node of the job, so nodes approved in earlier batches count too. All nodes
        /// Approved makes the job Accepted, otherwise it becomes Reviewing. A job with no nodes
        /// counts as Accepted. The same instance passed in is updated and saved without rewriting
        /// its pairs.
        /// </summary>
        public void CheckAndUpdateJobStatus(TranslationJob job)
        {
            job = LoadJobNodes(job);
            var accepted = !job.Nodes.Any(x => x.Status != NodeStatus.Approved);
            if (accepted)
            {
                job.Status = JobStatus.Accepted;
                auditService.AddEvent(job.Id, TranslationEventType.Updated, "Job Status: Accepted", -1);
            }
            else
            {
                job.Status = JobStatus.Reviewing;
                auditService.AddEvent(job.Id, TranslationEventType.Updated, "Job Status: Reviewing", -1);
            }

            Save(job, false);
        }

        /// <summary>
        /// The job is closed and saved first, and its nodes are loaded only when missing. Approved
        /// nodes keep their status, while every other node becomes Closed.
        /// </summary>
        public Attempt<TranslationJob> Archive(TranslationJob job)
        {
            job.Status = JobStatus.Closed;
            Save(job, false);

            if (job.Nodes == null)
                LoadJobNodes(job);

            foreach (var node in job.Nodes)
            {
                if (node.Status != NodeStatus.Approved)
                {
                    node.Status = NodeStatus.Closed;
                    nodeService.Save(node, false);
                }
            }
            return Attempt.Succeed(job);
        }

        /// <summary>
        /// The job is closed only when the provider accepts the cancel. It is saved with pairs, and
        /// each node is cancelled with returnToPending false. A missing provider and a refusal give
        /// the same failed attempt.
        /// </summary>
        public async Task<Attempt<TranslationJob>> Cancel(TranslationJob job, bool deleteNodes)
        {
            var returnToPending = false;

            var provider = translationProviders.GetProvider(job.ProviderKey);
            if (provider != null)
            {
                var cancelled = await provider.Cancel(job);
                if (cancelled)
                {
                    job.Status = JobStatus.Closed;
                    Save(job);

                    foreach (var node in job.Nodes)
                    {
                        nodeService.Cancel(node, returnToPending);
                    }

                    return Attempt.Succeed(job);
                }
            }

            return Attempt.Fail(job, new Exception("Provider not found/refused cancel"));
        }


        /// <summary>
        /// After the provider agrees, nodes are deleted either when deleteNodes is set or when they
        /// are still WorkingItem. The job is deleted last, which also removes its pairs.
        /// </summary>
        public async Task<Attempt<bool>> Remove(TranslationJob job, bool deleteNodes)
        {
            var provider = translationProviders.GetProvider(job.ProviderKey);
            if (provider != null)
            {
                var removed = await provider.Remove(job);
                if (removed.Success)
                {
                    // remove the nodes.
                    foreach(var node in job.Nodes)
                    {
                        if (deleteNodes || node.Status == NodeStatus.WorkingItem)
                        {
                            nodeService.Delete(node.Id);
                        }
                    }

                    Delete(job.Id);

                    return Attempt.Succeed(true);
                }
            }

            return Attempt.Fail(false, new Exception("Cannot find provider/provider refused"));
        }

        /// <summary>
        /// Only nodes that hold values are examined. A node whose properties show Updated moves to
        /// Reviewing and marks the job as updated, while a node still at or below WorkingItem marks
        /// it as pending. For example, with one Updated node and one WorkingItem node, the job
        /// becomes Partial, and with only Updated nodes it becomes Received. If no node has values
        /// the job is Received, and if values exist but none updated it goes back to Submitted.
        /// </summary>
        private JobStatus UpdateJobAndNodeStatus(TranslationJob job, bool save = true)
        {
            var updated = false;
            var pending = false;

            foreach (var node in job.Nodes.Where(x => x.HasValues()))
            {
                // Blanks are filled only on nodes where at least some properties were translated,
                // before the node's status is read from its properties.
                if (node.AnyTranslated())
                {
                    nodeService.TranslateBlanks(node);
                }

                var currentStatus = nodeService.GetStatusByProperties(node);

                if (currentStatus == NodeStatus.Updated)
                {
                    logger.Debug<TranslationJobService>("Updating Node Status {nodeId} {from} to {status}", node.Id, currentStatus, NodeStatus.Reviewing);
                    node.Status = NodeStatus.Reviewing;
                    updated = true;
                }
                else if (node.Status <= NodeStatus.WorkingItem)
                {
                    pending = true;
                }

                // Each examined node is saved whether or not its status changed, unless save is
                // false.
                if (save)
                    nodeService.Save(node);
            }

            var currentJobStatus = job.Status;

            if (!job.Nodes.Any(x => x.HasValues()))
            {
                job.Status = JobStatus.Received;
            }
            else if (updated)
            {
                job.Status = pending ? JobStatus.Partial : JobStatus.Received;
            }
            else
            {
                job.Status = JobStatus.Submitted;
            }

            logger.Debug<TranslationJobService>("Setting Job Status based on node values to: {status} (was {oldStatus})", job.Status, currentJobStatus);

            // Saved with node pairs, and an audit entry as user -1 is written on every saving
            // call, even when the status is unchanged.
            if (save)
            {
                this.auditService.AddEvent(job.Id, TranslationEventType.Updated, $"Check: Status changed to {job.Status}", -1);
                this.Save(job);
            }

            return job.Status;
        }

        /// <summary>
        /// Loads every job with its nodes and sibling flags through GetAll, then groups by status
        /// to count jobs and total their nodes. The grouping runs when the result is enumerated.
        /// </summary>
        public IEnumerable<JobStatusStats> GetStats()
        {
            return GetAll().GroupBy(x => x.Status).Select(x => new JobStatusStats
            {
                Status = x.Key,
                Count = x.Count(),
                NodeCount = x.Sum(y => y.Nodes.Count)
            });
        }
    }
}
