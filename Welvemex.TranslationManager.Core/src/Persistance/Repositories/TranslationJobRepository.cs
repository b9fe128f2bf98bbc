/*
 * Reads and writes translation jobs and the links between jobs and content nodes, on top of a
 * key-based repository base class bound to the "Translate_Jobs" table. Job queries start from the
 * base query, add WHERE filters on culture, status, provider, user or group, and either fetch
 * every matching row and map it to a TranslationJob, or hand the SQL to the base GetPaged with an
 * ORDER BY on Created. Status filters compare the JobStatus value cast to int, so a min/max pair
 * is an inclusive numeric range. Job-node pairs live in a second table and are handled as raw
 * TranslationJobNodeDto rows; SaveNodes syncs them to a given node list.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Mapping;
using Welvemex.TranslationManager.Core.Persistance.Models;
using Welvemex.TranslationManager.Core.Services;
using NPoco;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.Querying;
using Umbraco.Core.Scoping;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    internal class TranslationJobRepository :
        TranslationRepositoryKeyBase<TranslationJobDto, TranslationJob>,
        ITranslationJobRepository
    {
        /// <summary>
        /// The table name given to the base class is the one the base query and the ORDER BY in
        /// GetJobsByNodeIds refer to.
        /// </summary>
        public TranslationJobRepository(IScopeAccessor scopeAccessor, ILogger logger) 
            : base(scopeAccessor, logger, "Translate_Jobs")
        {
        }

        public IEnumerable<TranslationJob> GetByCulture(string name)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                    x.TargetCultureName == name);

            // Fetch runs the query at once, but the Select below maps lazily, so each enumeration
            // of the result maps the DTOs again.
            var dtos = Database.Fetch<TranslationJobDto>( sql );
            return dtos.Select(x => TranslationJobMapping.ToModel(x));
        }

        /// <summary>
        /// Paged variant of the culture lookup; the newest jobs come first because it sorts by
        /// Created descending.
        /// </summary>
        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByCulture(string name, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                    x.TargetCultureName == name).OrderByDescending<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        public IEnumerable<TranslationJob> GetByCultureAndStatus(string cultureName, JobStatus status)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                        x.TargetCultureName == cultureName &&
                        x.Status == (int)status);

            var dtos = Database.Fetch<TranslationJobDto>(sql);
            return dtos.Select(x => TranslationJobMapping.ToModel(x));
        }

        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByCultureAndStatus(string cultureName, JobStatus status, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                        x.TargetCultureName == cultureName &&
                        x.Status == (int)status).OrderByDescending<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        /// <summary>
        /// Both bounds are inclusive; if minStatus is greater than maxStatus no row can match and
        /// the page is empty.
        /// </summary>
        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByCultureAndStatus(string cultureName, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                        x.TargetCultureName == cultureName &&
                        x.Status >= (int)minStatus && x.Status <= (int)maxStatus
                ).OrderByDescending<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        /// <summary>
        /// Open-ended range: STATUSMAX is the upper bound, so every status from minStatus upward
        /// matches.
        /// </summary>
        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByCultureAndMinStatus(string cultureName, JobStatus minStatus, int page, int pageSize)
        {
            return GetByCultureAndStatus(cultureName, minStatus, JobStatus.STATUSMAX, page, pageSize);
        }

        /// <summary>
        /// Jobs count as archived here when their status is Accepted or any later value up to
        /// STATUSMAX.
        /// </summary>
        public Umbraco.Core.Models.PagedResult<TranslationJob> GetArvhivedByCulture(string cultureName, int page, int pageSize)
        {
            return GetByCultureAndMinStatus(cultureName, JobStatus.Accepted, page, pageSize);

        }

        public IEnumerable<TranslationJob> GetByStatus(JobStatus status)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                            x.Status == (int)status);

            var dtos = Database.Fetch<TranslationJobDto>(sql);
            return dtos.Select(x => TranslationJobMapping.ToModel(x));
        }

        /// <summary>
        /// The InvariantContains expression on Name is turned into the WHERE clause, so matching
        /// happens in the database rather than in memory.
        /// </summary>
        public Umbraco.Core.Models.PagedResult<TranslationJob> Find(string query, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x => x.Name.InvariantContains(query)).OrderByDescending<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        public IEnumerable<TranslationJob> GetByStatus(JobStatus min, JobStatus max)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                    x.Status >= (int)min && x.Status <= (int)max);

            var dtos = Database.Fetch<TranslationJobDto>(sql);
            return dtos.Select(x => TranslationJobMapping.ToModel(x));
        }

        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByStatus(JobStatus minStatus, JobStatus maxStatus, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                    x.Status >= (int)minStatus && x.Status <= (int)maxStatus).OrderByDescending<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        public IEnumerable<TranslationJob> GetByProviderAndStatus(Guid providerKey, JobStatus status)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                        x.ProviderKey == providerKey
                        && x.Status == (int)status);

            var dtos = Database.Fetch<TranslationJobDto>(sql);
            return dtos.Select(x => TranslationJobMapping.ToModel(x));
        }

        #region Job nodes

        public IEnumerable<TranslationJob> GetJobsInGroup(string groupId)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x => x.GroupId == groupId);

            var dtos = Database.Fetch<TranslationJobDto>(sql);
            return dtos.Select(x => TranslationJobMapping.ToModel(x));
        }

        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByProvider(Guid key, string cultureName, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                    x.ProviderKey == key && x.TargetCultureName == cultureName
                    && x.Status >= (int)minStatus && x.Status <= (int)maxStatus).OrderByDescending<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);

        }

        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByProvider(Guid key, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x =>
                    x.ProviderKey == key && x.Status >= (int)minStatus && x.Status <= (int)maxStatus)
                .OrderByDescending<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        /// <summary>
        /// Unlike the culture and provider queries, both user queries sort by Created ascending, so
        /// the oldest jobs come first.
        /// </summary>
        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByUser(int userId, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x => x.UserId == userId)
                .OrderBy<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByUserAndStatus(int userId, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x => x.UserId == userId && x.Status >= (int)minStatus && x.Status <= (int)maxStatus)
                .OrderBy<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        public Umbraco.Core.Models.PagedResult<TranslationJob> GetByUserCultureAndStatus(int userId, string cultureName, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationJobDto>(x => x.UserId == userId && x.TargetCultureName == cultureName && x.Status >= (int)minStatus && x.Status <= (int)maxStatus)
                .OrderByDescending<TranslationJobDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }


        /// <summary>
        /// Id 0 marks an item the database has not stored yet; only then is Created stamped with
        /// the current UTC time, so later saves keep the original creation time.
        /// </summary>
        public override TranslationJob Save(TranslationJob item)
        {
            if (item.Id == 0)
            {
                item.Created = DateTime.Now.ToUniversalTime();
            }
            return base.Save(item);
        }

        /// <summary>
        /// Base query for the job-node link table; unlike GetBaseQuery it selects every column of
        /// TranslationJobNodeDto rows, not jobs.
        /// </summary>
        private Sql<ISqlContext> GetNodePairSql()
        {
            return Sql()
                .Select("*")
                .From<TranslationJobNodeDto>();
        }

        public TranslationJobNodeDto GetJobNodePair(int jobId, int nodeId)
        {
            var sql = GetNodePairSql()
                .Where<TranslationJobNodeDto>(x => x.JobId == jobId && x.NodeId == nodeId);

            // FirstOrDefault returns null when the job and node are not linked.
            return Database.FirstOrDefault<TranslationJobNodeDto>(sql);
        }

        public IEnumerable<TranslationJobNodeDto> GetNodePairs(int jobId)
        {
            var sql = GetNodePairSql()
                .Where<TranslationJobNodeDto>(x => x.JobId == jobId);

            return Database.Fetch<TranslationJobNodeDto>(sql);
        }

        /// <summary>
        /// Finds a job through the link table and then loads it with a second query via Get; if the
        /// node is linked to several jobs, the query has no ORDER BY, so the database's row order
        /// decides which job comes back.
        /// </summary>
        public TranslationJob GetJobByNodeId(int nodeId)
        {
            var sql = GetNodePairSql()
                .Where<TranslationJobNodeDto>(x => x.NodeId == nodeId);

            var dto = Database.FirstOrDefault<TranslationJobNodeDto>(sql);
            // No link for this node means no job, so null is returned without calling Get.
            if (dto != null)
            {
                return Get(dto.JobId);
            }

            return null;
        }

        public Umbraco.Core.Models.PagedResult<TranslationJob> GetJobsByNodeIds(int page, int pageSize, params int[] nodeIds)
        {
            // The WHERE on the joined table drops jobs with no matching link, and a job linked to
            // two of the given nodes yields one row per link.
            var sql = GetBaseQuery(false)
                .LeftJoin<TranslationJobNodeDto>().On<TranslationJobDto, TranslationJobNodeDto>(left => left.Id, right => right.JobId)
                .Where<TranslationJobNodeDto>(x => nodeIds.Contains(x.NodeId))
                .OrderBy(tableName + ".Created");

            return GetPaged(page, pageSize, sql);
        }

        public TranslationJobNodeDto SaveNodePair(TranslationJobNodeDto pair)
        {
            // NPoco's Save inserts or updates depending on whether the primary key is set; the
            // same instance is returned, so callers can read its key after an insert.
            Database.Save<TranslationJobNodeDto>(pair);
            return pair;
        }

        /// <summary>
        /// make sure all the nodes in the list are saved for the translation job
        /// remove any that are not in
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="nodes"></param>
        public void SaveNodes(int jobId, IEnumerable<TranslationNode> nodes)
        {

            // An empty list leaves all existing links in place; to clear a job's links,
            // DeletePairsForJob must be called instead.
            if (!nodes.Any())
            {
                // no nodes - don't do anything
                return;
            }


            // Loaded once before any change, so the two loops below compare against the links as
            // they were on entry.
            var existingNodeList = GetNodePairs(jobId).ToList();

            foreach (var node in nodes)
            {
                // Example: existing links to nodes 1 and 2, new list 2 and 3: node 3 gets a new
                // pair here, node 2 is skipped. Because existingNodeList is not updated inside
                // this loop, an id that appears twice in nodes and was not stored yet gets two
                // pairs.
                if (!existingNodeList.Any(x => x.NodeId == node.Id))
                {
                    var pair = new TranslationJobNodeDto
                    {
                        JobId = jobId,
                        NodeId = node.Id
                    };

                    SaveNodePair(pair);
                }
            }

            // Continuing the example, the pair for node 1 is deleted here because node 1 is not in
            // the new list; nodes is enumerated again for each existing pair.
            foreach (var existingNode in existingNodeList)
            {
                if (!nodes.Any(x => x.Id == existingNode.NodeId))
                {
                    // not in the list of new nodes - remove it
                    DeleteJobNodePair(existingNode.Id);
                }
            }
        }

        /// <summary>
        /// COUNT(*) yields 0 when the job has no links, so ExecuteScalar always has a value to
        /// return.
        /// </summary>
        public int GetJobNodeCount(int jobId)
        {
            var sql = Sql()
                .Select("COUNT(*)")
                .From<TranslationJobNodeDto>()
                .Where<TranslationJobNodeDto>(x => x.JobId == jobId);

            return Database.ExecuteScalar<int>(sql);
        }

        /// <summary>
        /// The argument is the primary key of a TranslationJobNodeDto row, not a job id or node id.
        /// </summary>
        public void DeleteJobNodePair(int id)
        {
            Database.Delete<TranslationJobNodeDto>(id);
        }

        /// <summary>
        /// Removes all links of the job in a single DELETE statement; the job row itself is left
        /// untouched.
        /// </summary>
        public void DeletePairsForJob(int jobId)
        {
            var sql = Sql()
                .Delete()
                .From<TranslationJobNodeDto>()
                .Where<TranslationJobNodeDto>(x => x.JobId == jobId);

            Database.Execute(sql);
        }
        #endregion

        /// <summary>
        /// Overrides through which the base class converts its rows to models and back; both
        /// delegate to TranslationJobMapping, the same mapping the query methods here use.
        /// </summary>
        public override TranslationJob ConvertToModel(TranslationJobDto dto)
        {
            return TranslationJobMapping.ToModel(dto);
        }

        public override TranslationJobDto ConvertToDto(TranslationJob model)
        {
            return TranslationJobMapping.ToDto(model);
        }
    }
}
