/*
 * Declares data access for translation nodes, joining key-based lookup with the generic id-based
 * operations of ITranslationRepository. It adds queries by culture, job, master id, target id,
 * status and open siblings. The interface fixes only parameters and return shapes, so each
 * implementation decides how filters such as maxStatus and cultureName apply.
 */
using Welvemex.TranslationManager.Core.Models;
using System;
using System.Collections.Generic;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    public interface ITranslationNodeRepository : ITranslationKeyRepository<TranslationNode>, ITranslationRepository<TranslationNode>
    {

        void DeleteOpenByMasterId(int id);
        void DeleteOpenByTargetId(int id);

        IEnumerable<string> GetAllCultures();
        IEnumerable<TranslationNode> GetByCulture(string cultureName);
        Dictionary<string, int> GetCultureCounts(NodeStatus status);
        IEnumerable<TranslationNode> GetByJobId(int jobId);
        /// <summary>
        /// maxStatus is a plain int, while GetNodesByStatus takes a NodeStatus, so callers pass a
        /// numeric status value here.
        /// </summary>
        IEnumerable<TranslationNode> GetByMasterId(int id, int maxStatus);
        IEnumerable<TranslationNode> GetByTargetId(int id, int maxStatus);
        IEnumerable<TranslationNode> GetByTargetId(int id, int maxStatus, string cultureName);
        /// <summary>
        /// A call with only a status binds here through the empty-string default, since the paged
        /// overload below has no defaults.
        /// </summary>
        IEnumerable<TranslationNode> GetNodesByStatus(NodeStatus status, string cultureName = "");
        Umbraco.Core.Models.PagedResult<TranslationNode> GetNodesByStatus(NodeStatus status, string cultureName, int page, int pageSize);
        Umbraco.Core.Models.PagedResult<TranslationNode> GetNodesByIdAndStatus(NodeStatus status, int nodeId, int page, int pageSize);

        IEnumerable<TranslationNode> GetNodesInFlight();
        IEnumerable<TranslationNode> GetExistingNodes(int targetId, string cultureName, int status, Guid setKey);
        IEnumerable<TranslationNode> GetOpenSiblings(int masterId, int nodeId, string cultureName);
        /// <summary>
        /// Takes the same three arguments as GetOpenSiblings but answers with a bool instead of the
        /// nodes.
        /// </summary>
        bool HasOpenSiblings(int masterId, int nodeId, string cultureName);
        TranslationNode Clone(TranslationNode node);
    }
}
