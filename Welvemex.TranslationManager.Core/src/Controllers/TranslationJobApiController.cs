using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

using Welvemex.TranslationManager.Core.Hubs;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Services;

using Newtonsoft.Json;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Membership;
using Umbraco.Core.Services;
using Umbraco.Web.Mvc;

namespace Welvemex.TranslationManager.Core.Controllers
{
    /// <summary>
    ///  job api Contoller
    /// 
    ///  return those lovely jobs ahhhh.
    /// </summary>
    [PluginController("TranslationManager")]
    public class TranslationJobApiController : TranslationApiController
    {
        private readonly TranslationJobService jobService;
        private readonly TranslationNodeService nodeService;
        private readonly TranslationProviderCollection providers;

        private readonly TranslationAuditService auditService;

        public TranslationJobApiController(
            TranslationJobService jobService,
            TranslationNodeService nodeService,
            TranslationProviderCollection providers,
            TranslationAuditService auditService)
        {
            this.jobService = jobService;
            this.nodeService = nodeService;
            this.auditService = auditService;
            this.providers = providers;
        }


        /// <summary>
        ///  get a single job given an id
        /// </summary>
        /// <returns> a Translation Job (with no nodes)</returns>
        [HttpGet]
        public TranslationJob Get(int id)
        {
            // GetBase returns the job without its nodes. Use GetFull when nodes are needed.
            return jobService.GetBase(id);
        }

        /// <summary>
        ///  get a full job from the system with all the nodes
        ///  (using this method to get a job is slower that a get
        ///  so only use it if you really need it)
        /// </summary>
        /// <returns>the job (fully loaded with nodes)</returns>
        [HttpGet]
        public TranslationJob GetFull(int id)
        {
            var job = jobService.Get(id);
            if (job != null)
            {
                // Nodes are loaded onto the same job instance that is returned. An unknown id
                // gives null, not an error.
                jobService.LoadJobNodes(job);
                return job;
            }

            return null;
        }



        /// <summary>
        ///  get all the jobs with no nodes all at once.
        /// </summary>
        /// <returns>a IEnumerable of Jobs</returns>
        [HttpGet]
        public IEnumerable<TranslationJob> GetAll()
        {
            return jobService.GetAll();
        }



        /// <summary>
        ///  gets all the jobs for a particular culture
        /// </summary>
        /// <returns> Ienumerable of jobs </returns>
        [HttpGet]
        public IEnumerable<TranslationJob> GetByCulture(string id)
        {
            return jobService.GetByCultureId(id);
        }

        /// <summary>
        ///  get a paged list of a culture
        /// </summary>
        [HttpGet]
        public PagedResult<TranslationJob> GetByCulture(string id, int page)
        {
            return jobService.GetByCultureId(id, page);
        }

        /// <summary>
        ///  get by culture with status limit, 
        /// </summary>
        /// <param name="id">culture id </param>
        /// <param name="min">lowest status</param>
        /// <param name="max">max status</param>
        /// <param name="page">page index</param>
        [HttpGet]
        public PagedResult<TranslationJob> GetByCultureAndStatus(string id,
                                                                    JobStatus min, JobStatus max,
                                                                    int page)
        {
            return jobService.GetByCultureId(id, min, max, page);
        }

        /// <summary>
        ///  gets all the jobs with a particular status
        /// </summary>
        /// <param name="min">lowest status</param>
        /// <param name="max">highest status</param>
        /// <param name="page">page index</param>
        [HttpGet]
        public PagedResult<TranslationJob> GetByStatus(JobStatus min, JobStatus max, int page)
        {
            return jobService.GetByStatusRange(min, max, page);
        }

        /// <summary>
        ///  gets all the job in an archived state
        /// </summary>
        [HttpGet]
        public PagedResult<TranslationJob> GetArchivedByCulture(string id, int page)
        {
            return jobService.GetArchivedByCulture(id, page);
        }


        /// <summary>
        ///  gets all the nodes bound to a job
        /// </summary>
        [HttpGet]
        public IEnumerable<TranslationNode> GetAllNodesInJob(int id)
        {
            var currentUser = Security.CurrentUser;

            // pull all nodes.. 
            var nodes = jobService.GetNodesBare(id).ToList();

            return jobService.UpdateNodePermissions(nodes, currentUser);
        }


        /// <summary>
        ///  gets the basic node list (no values loaded)
        /// 
        ///  this will load all the data, for all the nodes 
        ///  rendering this method useless for jobs with a massive
        ///  number of nodes.
        /// </summary>
        [HttpGet]
        public IEnumerable<TranslationNode> GetFullNodesInJob(int id)
        {
            return jobService.GetNodesBasic(id);
        }

        /// <summary>
        ///  get nodes in job as a page
        /// </summary>
        [HttpGet]
        public PagedResult<TranslationNode> GetNodesByJob(int id, int page)
        {
            var nodes = jobService.GetJobNodes(id, page);
            var currentUser = Security.CurrentUser;

            if (nodes?.Items != null && nodes.Items.Any())
            {
                // Permissions are applied only to the nodes on this page, and only when the page
                // has any.
                nodes.Items = jobService.UpdateNodePermissions(nodes.Items.ToList(), currentUser);
            }

            return nodes;
        }



        /// <summary>
        ///  get a page from jobs with nodes attached to 
        ///  a particluar node id
        /// </summary>
        [HttpGet]
        public PagedResult<TranslationJob> GetJobsByContentId(int id, int page)
        {
            return jobService.GetJobByContentId(id, page);
        }

        /// <summary>
        ///  Create a new job & submit it to the provider..
        /// </summary>
        [HttpPost]
        public async Task<TranslationAttempt<TranslationJob>> Create(JobCreateOptions options)
        {
            if (options == null)
                return TranslationAttempt.Fail<TranslationJob>(new ArgumentNullException(nameof(options)));

            if (options.Nodes == null)
                return TranslationAttempt.Fail<TranslationJob>(new ArgumentNullException("Nodes"));

            // Logs how long the whole creation block takes, including the submit, at debug level.
            using (Logger.DebugDuration<TranslationJobApiController>("Creating Job: {0}", options.Name))
            {
                try
                {
                    var hubClient = new TranslationHubClient(options.ClientId);

                    // this is a bit of a cheat - not sure how to pass an argument of type Guid in via the JSON
                    var providerGuid = Guid.Parse(options.ProviderKey);

                    // Guid.Parse throws a FormatException on a null or malformed key. The catch
                    // below turns that, and these ArgumentExceptions, into a failed attempt rather
                    // than an HTTP error.
                    if (providerGuid == Guid.Empty) throw new ArgumentException("Invalid key");

                    var foundProvider = providers?.GetProvider(providerGuid);
                    if (foundProvider == null) throw new ArgumentException("Cannot find provider");

                    var jobProvider = foundProvider;

                    // set the job name if we don't have one. 
                    var jobName = options.Name;
                    // The default name uses the local server clock. "hh" is the 12-hour hour, so
                    // times twelve hours apart give the same name.
                    if (string.IsNullOrWhiteSpace(jobName))
                        jobName = "Translate_" + DateTime.Now.ToString("yyyyMMdd_hhmmss");

                    // Every job gets a group id. A generated one puts this job in a group of its
                    // own, and that id is what SubmitGroup takes.
                    if (string.IsNullOrWhiteSpace(options.GroupId))
                        options.GroupId = Guid.NewGuid().ToString();

                    hubClient.SendMessage($"Creating Job ({options.Nodes.FirstOrDefault().Culture.DisplayName}) with {jobProvider.Name}");

                    var jobOptions = new JobOptions
                    {
                        AutoApprove = options.AutoApprove
                    };

                    var currentUserId = GetCurrentUserId();
                    TranslationJob job = jobService.CreateJob(
                        jobName,
                        options.Nodes,
                        jobProvider,
                        options.ProviderOptions,
                        currentUserId,
                        jobOptions,
                        options.GroupId);

                    if (job != null)
                    {
                        // add an audit event to the job history
                        auditService.AddEvent(job.Id, TranslationEventType.Created, $"Created Job, {job.Nodes.Count} Nodes ", currentUserId);
                    }
                    else
                    {
                        return TranslationAttempt.Fail<TranslationJob>(new Exception("Error creating translation job"));
                    }

                    // Submit is called as a method here, not over HTTP. It catches its own
                    // exceptions and hands them back as a failed attempt, so a submit failure
                    // reaches the branch below rather than the outer catch.
                    var submitted = await Submit(job.Id);
                    if (submitted.Success == false)
                    {
                        // if the job fails to submit - as in something has gone wrong
                        // cancel it. without deleting the nodes (in case the user see's 
                        // an error and tries to submit again)

                        await Cancel(job.Id, false);

                        foreach (var item in options.Nodes)
                        {
                            item.Status = NodeStatus.Open;
                            nodeService.Save(item);
                        }
                        // This event is recorded after the cancel, so the job history shows the
                        // Cancelled entry written by Cancel and then this Error entry.
                        auditService.AddEvent(job.Id, TranslationEventType.Error, $"Error: {submitted.Exception.Message}", currentUserId);

                        return TranslationAttempt.Fail<TranslationJob>("Error submitting job", submitted.Exception);
                    }
                    auditService.AddEvent(job.Id, TranslationEventType.Submitted, "Submitted", currentUserId);

                    return TranslationAttempt.Succeed(submitted.Result);
                }
                catch (Exception ex)
                {
                    Logger.Error<TranslationJobApiController>("Error creating translation job", ex);
                    return TranslationAttempt.Fail<TranslationJob>("Error creating translation job", ex);
                }
            }

        }

        /// <summary>
        ///  submit a previously saved (but not submitted) job.  
        ///  to the provider
        /// </summary>
        [HttpPost]
        public async Task<Attempt<TranslationJob>> Submit(int id)
        {
            try
            {
                var job = EnsureJob(id);
                return await jobService.SubmitJob(job);
            }
            catch (Exception ex)
            {
                Logger.Error<TranslationJobApiController>("Failed to submit job: {0}", ex.Message);
                // Any failure, including an unknown id from EnsureJob, comes back as a failed
                // attempt with a null result.
                return Attempt.Fail<TranslationJob>(null, ex);
            }
        }

        /// <summary>
        ///  submits a group of jobs (all the jobs with the same group of nodes)
        /// </summary>
        [HttpPost]
        public async Task<Attempt<IEnumerable<TranslationJob>>> SubmitGroup(string id)
        {
            return await jobService.SubmitGroup(id);
        }


        /// <summary>
        ///  general function to archive a job.
        /// </summary>
        /// <returns>bool</returns>
        [HttpPost]
        public bool Archive(int id)
        {
            var job = EnsureJob(id);
            // The Archived event is written before jobService.Archive runs, so it appears in
            // history even if archiving returns false.
            auditService.AddEvent(id, TranslationEventType.Archived, "", GetCurrentUserId());
            return jobService.Archive(job);
        }


        /// <summary>
        ///  canecl a job 
        /// </summary>
        [HttpPost]
        public async Task<Attempt<TranslationJob>> Cancel(int id, bool deleteNodes)
        {
            var job = jobService.Get(id);
            // An unknown id returns a failed attempt here instead of throwing, unlike the
            // endpoints that use EnsureJob.
            if (job == null) return Attempt.Fail<TranslationJob>();

            // The Cancelled event is written before the cancel runs. Create also reaches this when
            // a submit fails, and then the event text still says "Cancelled by user".
            auditService.AddEvent(id, TranslationEventType.Cancelled, "Cancelled by user", GetCurrentUserId());

            return await jobService.Cancel(job, deleteNodes);
        }

        /// <summary>
        /// remove the job from disk.
        /// </summary>
        /// <returns>bool</returns>
        [HttpPost]
        public async Task<bool> Remove(int id)
        {
            var job = EnsureJob(id);
            // true is passed along with the job to jobService.Remove.
            return await jobService.Remove(job, true);
        }


        [HttpPost]
        public bool ResetJob(int id, int status)
        {
            var job = EnsureJob(id);
            // The int from the request is cast straight to JobStatus.
            var newStatus = (JobStatus)status;

            var result = jobService.ResetStatus(job, newStatus);

            auditService.AddEvent(id, TranslationEventType.Reset, $"Reset to {newStatus}", GetCurrentUserId());

            // This is true only when the status the service reports after the reset equals the
            // requested value. Asking for status 3 and getting 2 back gives false, even though the
            // Reset audit event below has already been written.
            return ((int) result) == status;

        }


        /// <summary>
        ///  approval process.. 
        ///  this is the process that completes the job.
        /// </summary>
        [HttpPost]
        public bool Approve(int id, JobApproveOptions options)
        {
            var job = EnsureJob(id);
            if (options != null)
            {
                // A null NodeIds list passes this check. Only a list that is present but empty is
                // rejected.
                if (options.NodeIds?.Any() == false)
                {
                    throw new ArgumentNullException("Option doesn't contain any nodes");
                }
            }
            else
            {
                throw new ArgumentNullException(nameof(options));
            }

            var currentUserId = GetCurrentUserId();

            var success = jobService.Progress(
                job,
                options.NodeIds,
                options.Publish,
                options.Approve,
                options.Check,
                currentUserId);

            // Audit events are written only for a successful call with Check set. Published is
            // recorded only together with Approved.
            if (success && options.Check)
            {
                auditService.AddEvent(id, TranslationEventType.Approved, "Approved", currentUserId);
                if (options.Publish)
                {
                    auditService.AddEvent(id, TranslationEventType.Published, "Published", currentUserId);
                }
            }

            return success;
        }

        /// <summary>
        ///  gets a job by id, throwing if the job can't be found
        /// </summary>
        private TranslationJob EnsureJob(int id)
        {
            var job = jobService.Get(id);
            // Used by the endpoints that must fail on an unknown id. The exception names the id
            // parameter.
            if (job == null)
                throw new ArgumentOutOfRangeException(nameof(id), "Job not found");

            return job;
        }


        #region Job Outlines


        /// <summary>
        ///  summary - this returns a very slim version of 
        ///  the job info for screens that are trying to 
        ///  summarise a number of jobs without loading 
        ///  the nodes.
        /// 
        ///  this method groups the summary by target culture, 
        ///  allowing you to see how many jobs are in different
        ///  languages.
        /// </summary>
        [HttpGet]
        public IEnumerable<SummaryItem> GetSummaryInfo(JobStatus status)
        {
            var jobs = jobService.GetByStatus(status);
            return GroupAndOrderSummary(jobs);
        }

        /// <summary>
        /// Same grouping as GetSummaryInfo, but over a range of statuses.
        /// </summary>
        [HttpGet]
        public IEnumerable<SummaryItem> GetSummaryRange(JobStatus min, JobStatus max)
        {
            var jobs = jobService.GetByStatusRange(min, max);
            return GroupAndOrderSummary(jobs);
        }


        /// <summary>
        ///  returns the number of jobs that have a particular status
        /// </summary>
        [HttpGet]
        public object GetSummaryCount(JobStatus min, JobStatus max)
        {
            var jobs = jobService.GetByStatusRange(min, max).ToList();

            // This runs one GetNodesBare query per job. Because it is lazy, the queries run when
            // Sum is called below, not here.
            IEnumerable<int> nodeCounts = jobs.Select(x => jobService.GetNodesBare(x.Id).Count());

            return new
            {
                Jobs = jobs.Count,
                Nodes = nodeCounts.Sum()
            };
        }


        /// <summary>
        ///  returns just the number of pages involved with the jobs between 
        ///  two status. 
        /// </summary>
        [HttpGet]
        public int GetNodeCount(JobStatus min, JobStatus max)
        {
            // Only each job's node count is loaded, not its nodes, unlike GetSummaryCount.
            return jobService.LoadNodeCounts(jobService.GetByStatusRange(min, max)).Select(x => x.NodeCount).Sum();
        }


        /// <summary>
        ///  get the audit info for a particular job
        /// </summary>
        [HttpGet]
        public IEnumerable<TranslationAuditItem> GetJobHistory(int id)
        {
            return auditService.GetByJobId(id);
        }
        #endregion



        /// <summary>
        ///  groups and orders summary details..
        /// </summary>
        private IEnumerable<SummaryItem> GroupAndOrderSummary(IEnumerable<TranslationJob> jobs)
        {
            // Jobs are grouped by culture Name, and the display name is taken from the first job
            // in each group. Ordering is by display name, so two names that display the same keep
            // separate entries. The result is lazy and is worked out when it is serialized.
            return jobs.GroupBy(x => x.TargetCulture.Name)
                .Select(x => new SummaryItem
                {
                    DisplayName = x.FirstOrDefault().TargetCulture.DisplayName,
                    Name = x.FirstOrDefault().TargetCulture.Name,
                    Count = x.Count()
                })
                .OrderBy(x => x.DisplayName);
        }



        /// <summary>
        ///  Check all jobs with in progress status.
        /// </summary>
        [HttpGet]
        public async Task<int> CheckPending() => (await jobService.CheckAll(false)).Result;


        /// <summary>
        /// Records a manual check in the audit trail, then checks this one job. Failures come back
        /// as a failed attempt and are not thrown.
        /// </summary>
        [HttpGet]
        public async Task<TranslationAttempt<bool>> CheckPendingById(int id)
        {
            using (Logger.DebugDuration<TranslationJobApiController>("Checking Job", "Job Checked"))
            {
                try
                {
                    auditService.AddEvent(id, TranslationEventType.Checked, "Manual job check", GetCurrentUserId());

                    var lastCheck = await jobService.CheckJob(id);
                    if (lastCheck.Success)
                    {
                        return TranslationAttempt.Succeed(true);
                    }
                    else
                    {
                        return TranslationAttempt.Fail<bool>(lastCheck.Exception);
                    }
                }
                catch (Exception ex)
                {
                    return TranslationAttempt.Fail<bool>("Failure Checking job", ex);
                }
            }
        }


        private int GetCurrentUserId()
        {
            if (Security.CurrentUser != null)
                return Security.CurrentUser.Id;

            // 0 stands for "no signed-in user" in audit events and job ownership.
            return 0;
        }


        /// <summary>
        ///  get all the jobs for a particular user id
        /// </summary>
        [HttpGet]
        public PagedResult<TranslationJob> GetByUser(int id, int page)
        {
            return jobService.GetByUser(id, page);
        }

        /// <summary>
        ///  get the jobs for a user that have a particluar status.
        /// </summary>
        [HttpGet]
        public PagedResult<TranslationJob> GetByUserAndStatus(int id, JobStatus min, JobStatus max, int page)
        {
            return jobService.GetByUserAndStatus(id, min, max, page);
        }

        /// <summary>
        ///  get the jobs for a user that have a particluar status with in 
        ///  a culture
        /// </summary>
        [HttpGet]
        public PagedResult<TranslationJob> GetByUserCultureAndStatus(int id,
                                        string cultureId, JobStatus min, JobStatus max, int page)
        {
            return jobService.GetByUserCultureAndStatus(id, cultureId, min, max, page);
        }

        /// <summary>
        ///  gets the username values for a lsit of ids
        /// </summary>
        [HttpPost]
        public IDictionary<int, string> GetUserDisplayNames(IEnumerable<int> ids)
        {
            // ids must not be null. ToArray is called on it directly.
            var users = Services.UserService.GetUsersById(ids.ToArray());
            if (users != null && users.Any())
            {
                return users.ToDictionary(x => x.Id, y => y.Name);
            }

            // This fallback is used only when no users are found at all. Then every id maps to
            // "Unknown". If only some users are found, the ids with no user are left out of the
            // dictionary above. Duplicate ids make ToDictionary throw.
            return ids.ToDictionary(x => x, y => "Unknown");
        }

        /// <summary>
        ///  gets the display name for a user by their id
        /// </summary>
        /// <param name="id">user id</param>
        /// <returns>the user display name, or 'Unknown' if the user is not found (or deleted)</returns>
        [HttpGet]
        public string GetUserDisplayName(int id)
        {
            var user = Services.UserService.GetUserById(id);
            if (user != null)
                return user.Name;

            return "Unknown";
        }

        /// <summary>
        ///  returns simple stats for the dashboard
        /// </summary>
        [HttpGet]
        public IEnumerable<JobStatusStats> GetStats() => jobService.GetStats();
    }




    /// <summary>
    /// DefaultNamingStrategy keeps the JSON property names exactly as the C# names, so clients must
    /// send Name, ProviderKey and the rest in that exact case, not camelCase.
    /// </summary>
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class JobCreateOptions
    {
        public string Name { get; set; }
        /// <summary>
        /// This is a string on the wire and is parsed into a Guid in Create.
        /// </summary>
        public string ProviderKey { get; set; }
        public IEnumerable<TranslationNode> Nodes { get; set; }
        public object ProviderOptions { get; set; }
        public bool AutoApprove { get; set; }
        /// <summary>
        /// Hub messages about progress are sent to this client.
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// If left empty, Create fills this with a new Guid string before the job is created.
        /// </summary>
        public string GroupId { get; set; }
    }


    /// <summary>
    /// Property names are kept as declared here, in the same way as JobCreateOptions.
    /// </summary>
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class JobApproveOptions
    {
        public IEnumerable<int> NodeIds { get; set; }
        public bool Publish { get; set; }
        public bool Approve { get; set; }
        /// <summary>
        /// Only when this is set does Approve write the Approved and Published audit events.
        /// </summary>
        public bool Check { get; set; }
    }
}
