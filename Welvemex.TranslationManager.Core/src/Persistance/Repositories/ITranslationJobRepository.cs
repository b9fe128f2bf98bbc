/*
 * Declares the storage contract for translation jobs. Jobs can be fetched by Guid through the
 * inherited key repository, and by culture, status, provider, user, node or group. Jobs are linked
 * to content nodes through job-node pair records, which can be read, saved and deleted one at a
 * time or for a whole job. Most queries come both as a full list and as a paged result taking page
 * and pageSize, and status ranges take min and max JobStatus values.
 */
using System;
using System.Collections.Generic;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance;
using Welvemex.TranslationManager.Core.Persistance.Models;
using Welvemex.TranslationManager.Core.Persistance.Repositories;

using Umbraco.Core.Logging;
using Umbraco.Core.Models;

using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    /// <summary>
    /// Job repository
    /// </summary>
    public interface ITranslationJobRepository : ITranslationKeyRepository<TranslationJob>
    {
        /// <summary>
        /// Takes a job id and the nodes to attach to it; the pair methods below work on the
        /// TranslationJobNodeDto records that link one job to one node.
        /// </summary>
        void SaveNodes(int jobId, IEnumerable<TranslationNode> nodes);
        void DeleteJobNodePair(int id);
        void DeletePairsForJob(int jobId);
        PagedResult<TranslationJob> GetArvhivedByCulture(string cultureName, int page, int pageSize);
        
        PagedResult<TranslationJob> GetByCultureAndMinStatus(string cultureName, JobStatus minStatus, int page, int pageSize);
        IEnumerable<TranslationJob> GetByCultureAndStatus(string cultureName, JobStatus status);
        PagedResult<TranslationJob> GetByCultureAndStatus(string cultureName, JobStatus status, int page, int pageSize);
        PagedResult<TranslationJob> GetByCultureAndStatus(string cultureName, JobStatus minStatus, JobStatus maxStatus,
            int page, int pageSize);

        IEnumerable<TranslationJob> GetByCulture(string name);
        PagedResult<TranslationJob> GetByCulture(string name, int page, int pageSize);

        IEnumerable<TranslationJob> GetByProviderAndStatus(Guid providerKey, JobStatus status);
        IEnumerable<TranslationJob> GetByStatus(JobStatus status);
        IEnumerable<TranslationJob> GetByStatus(JobStatus min, JobStatus max);
        PagedResult<TranslationJob> GetByStatus(JobStatus min, JobStatus max, int page, int pageSize);
        
        TranslationJob GetJobByNodeId(int nodeId);
        /// <summary>
        /// nodeIds is a params array, so ids can be passed one by one, as in GetJobsByNodeIds(1,
        /// 20, 1050, 1051); C# requires params to come last, which is why page and pageSize come
        /// first.
        /// </summary>
        PagedResult<TranslationJob> GetJobsByNodeIds(int page, int pageSize, params int[] nodeIds);
        int GetJobNodeCount(int jobId);

        TranslationJobNodeDto GetJobNodePair(int jobId, int nodeId);
        IEnumerable<TranslationJobNodeDto> GetNodePairs(int jobId);
        TranslationJobNodeDto SaveNodePair(TranslationJobNodeDto pair);

        /// <summary>
        /// Two provider overloads: one also filters by culture name, the other covers all cultures.
        /// </summary>
        PagedResult<TranslationJob> GetByProvider(Guid key, string cultureName, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize);
        PagedResult<TranslationJob> GetByProvider(Guid key, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize);

        PagedResult<TranslationJob> Find(string query, int page, int pageSize);
        IEnumerable<TranslationJob> GetJobsInGroup(string groupId);

        // user based query
        PagedResult<TranslationJob> GetByUserCultureAndStatus(int userId, string cultureName, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize);
        PagedResult<TranslationJob> GetByUserAndStatus(int userId, JobStatus minStatus, JobStatus maxStatus, int page, int pageSize);
        PagedResult<TranslationJob> GetByUser(int userId, int page, int pageSize);
    }
}
