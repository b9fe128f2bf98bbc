using Umbraco.Core.Logging;
using System;
using System.Linq;
using System.Collections.Generic;

using Umbraco.Core.Models;
using Umbraco.Core.Persistence;
using Umbraco.Core.Scoping;
using NPoco;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;
using Welvemex.TranslationManager.Core.Persistance.Mapping;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    /// <summary>
    /// Repository for translation nodes in the "Translate_Nodes" table, mapping rows to models
    /// through TranslationNodeMapping.
    /// </summary>
    class TranslationNodeRepository : TranslationRepositoryKeyBase<TranslationNodeDto, TranslationNode>, ITranslationNodeRepository
    {
        public TranslationNodeRepository(IScopeAccessor scopeAccessor, ILogger logger)
            : base(scopeAccessor, logger, "Translate_Nodes")
        {                
        }

        public override TranslationNode Save(TranslationNode item)
        {
            // Updated is always stored in UTC, so comparisons and ordering don't depend on the
            // server's time zone.
            item.Updated = DateTime.Now.ToUniversalTime();
            // Id 0 marks an unsaved node, so Created is set only on first save and then shares the
            // exact same timestamp as Updated.
            if (item.Id == 0) item.Created = item.Updated;

            return base.Save(item);
        }


        /// <summary>
        ///  removes any open jobs for a given master node ID.
        ///  basicaly if you change global settings while the job is running then the translation will not run.
        /// </summary>
        /// <param name="id"></param>
        public void DeleteOpenByMasterId(int id)
        {
            // A max status of 0 limits the delete to rows with status exactly 0, leaving anything
            // already past that stage alone.
            var openNodes = GetByMasterId(id, 0);
            foreach (var node in openNodes)
            {
                Delete(node.Id);
            }
        }

        /// <summary>
        /// remvoed any open jobs for a given target node ID.
        /// 
        /// basicaly if you change global settings while the job is running then the translation will not run.
        /// </summary>
        /// <param name="id"></param>
        public void DeleteOpenByTargetId(int id)
        {
            // As with the master delete, only status 0 rows for this target are removed.
            var openNodes = GetByTargetId(id, 0);
            foreach(var node in openNodes)
            {
                Delete(node.Id);
            }
        }


        /// <summary>
        ///  see if a master doc has existing translation items that are in our language
        ///  /and are still 'open' (not complete or failed)
        /// </summary>
        public bool HasOpenSiblings(int masterId, int nodeId, string cultureName)
        {
            // GetBaseQuery(true) builds a count query, so the scalar is a row count; the node
            // being checked is excluded by its own Id so it never counts as its own sibling.
            var sql = GetBaseQuery(true)
                      .Where<TranslationNodeDto>(x => x.MasterNodeId == masterId && x.CultureName == cultureName && x.Id != nodeId && x.Status >= 0 && x.Status < 3);

            return Database.ExecuteScalar<int>(sql) > 0;
        }


        /// <summary>
        ///  Gets exising translation items that are the target language and node, and haven't completed or failed.
        /// </summary>
        public IEnumerable<TranslationNode> GetOpenSiblings(int masterId, int nodeId, string cultureName)
        {
            // Status 0 to 2 counts as open here, while GetNodesInFlight also takes in status 3.
            var sql = GetBaseQuery(false)
                .Where<TranslationNodeDto>(x => x.MasterNodeId == masterId && x.CultureName == cultureName && x.Id != nodeId && x.Status >= 0 && x.Status < 3);

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }

        public IEnumerable<TranslationNode> GetNodesInFlight()
        {
            // Negative statuses and anything from 4 upward are left out, so this covers status 0
            // through 3 only.
            var sql = GetBaseQuery(false)
                .Where<TranslationNodeDto>(x => x.Status >= 0 && x.Status < 4);

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }

        public IEnumerable<TranslationNode> GetNodesByStatus(NodeStatus status, string cultureName = "")
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationNodeDto>(x => x.Status == (int)status);

            // An empty or whitespace culture name means no culture filter, so every culture is
            // returned.
            if (!string.IsNullOrWhiteSpace(cultureName))
                sql = sql.Where<TranslationNodeDto>(x => x.CultureName == cultureName);

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }


        public PagedResult<TranslationNode> GetNodesByStatus(NodeStatus status, string cultureName, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationNodeDto>(x => x.Status == (int)status);

            if (!string.IsNullOrWhiteSpace(cultureName))
                sql = sql.Where<TranslationNodeDto>(x => x.CultureName == cultureName);

            // Newest first; paging needs a fixed order or rows could repeat or go missing between
            // pages.
            sql = sql.OrderByDescending<TranslationNodeDto>(x => x.Created);

            return GetPaged(page, pageSize, sql);
        }

        public PagedResult<TranslationNode> GetNodesByIdAndStatus(NodeStatus status, int nodeId, int page, int pageSize)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationNodeDto>(x => x.Status == (int)status);

            // A node id of 0 or below drops the master filter and pages every node in the given
            // status.
            if (nodeId > 0)
                sql = sql.Where<TranslationNodeDto>(x => x.MasterNodeId == nodeId);

            sql = sql.OrderByDescending<TranslationNodeDto>(x => x.Created);
            return GetPaged(page, pageSize, sql);
        }


        /// <summary>
        /// Gets existing translaion items that are waiting
        /// or processing (but not returned.. from the translation API) 
        /// the sql here is a little ... faffy - it's double checking the
        /// translation nodes because we can't 100% trust them, and it wants
        /// to avoid repeating the process.
        /// </summary>
        public IEnumerable<TranslationNode> GetExistingNodes(int targetId, string cultureName, int status, Guid setKey)
        {
            // All four values must match, including the set key, so the same target and culture in
            // another set is not treated as existing work.
            var sql = GetBaseQuery(false)
                        .Where<TranslationNodeDto>(
                        x => x.TargetNodeId == targetId
                        && x.CultureName == cultureName && x.Status == status
                        && x.SetKey == setKey
                        );

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }


        /// <summary>
        ///  get all the nodes with a given master doc id (that match the status)
        /// </summary>
        public IEnumerable<TranslationNode> GetByMasterId(int id, int maxStatus)
        {
            // The status range is inclusive at both ends and always starts at 0, so negative
            // statuses are never returned.
            var sql = GetBaseQuery(false)
                        .Where<TranslationNodeDto>(x => x.MasterNodeId == id && x.Status >= 0 && x.Status <= maxStatus);

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }

        /// <summary>
        ///  gets nodes that match this target on (target is included)
        /// </summary>
        public IEnumerable<TranslationNode> GetByTargetId(int id, int maxStatus)
        {
            var sql = GetBaseQuery(false)
                        .Where<TranslationNodeDto>(x => x.TargetNodeId == id && x.Status >= 0 && x.Status <= maxStatus);

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }


        /// <summary>
        /// Same as GetByTargetId but also restricted to one culture name.
        /// </summary>
        public IEnumerable<TranslationNode> GetByTargetId(int id, int maxStatus, string cultureName)
        {
            var sql = GetBaseQuery(false)
                        .Where<TranslationNodeDto>(x => x.TargetNodeId == id && x.CultureName == cultureName && x.Status >= 0 && x.Status <= maxStatus);

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }

        public IEnumerable<string> GetAllCultures()
        {
            var sql = Sql()
                .Select("DISTINCT(cultureName)")
                .From<TranslationNodeDto>();

            return Database.Fetch<string>(sql);
        }

        public IEnumerable<TranslationNode> GetByCulture(string cultureName)
        {
            var sql = GetBaseQuery(false)
                        .Where<TranslationNodeDto>(x => x.CultureName == cultureName);

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }

        /// <summary>
        /// Holds one row of a two-column result; the property names must match the SQL aliases
        /// Item1 and Item2.
        /// </summary>
        private class ResultPair<T1, T2>
        {
            public T1 Item1 { get; set; }

            public T2 Item2 { get; set; }
        }

        public Dictionary<string, int> GetCultureCounts(NodeStatus status)
        {
            var sql = Sql().Select("cultureName as Item1, Count(*) as Item2")
                            .From<TranslationNodeDto>()
                            .Where<TranslationNodeDto>(x => x.Status == (int)status)
                            .GroupBy<TranslationNodeDto>(x => x.CultureName);

            var counts = Database.Fetch<ResultPair<string, int>>(sql);
            // The grouping is on culture name, so the keys are distinct and ToDictionary won't hit
            // a duplicate key.
            return counts.ToDictionary(k => k.Item1, v => v.Item2);
        }

        public IEnumerable<TranslationNode> GetByJobId(int jobId)
        {
            // Only nodes linked to the job through the job-node table come back; the Where on
            // JobId drops unmatched rows, so this acts as an inner join.
            var sql = GetBaseQuery(false)
                 .LeftJoin<TranslationJobNodeDto>()
                 .On<TranslationNodeDto, TranslationJobNodeDto>(left => left.Id, right => right.NodeId)
                 .Where<TranslationJobNodeDto>(x => x.JobId == jobId);

            var dtos = Database.Fetch<TranslationNodeDto>(sql);
            return dtos.Select(x => TranslationNodeMapping.ToModel(x));
        }

        public TranslationNode Clone(TranslationNode node)
        {
            // used to 'pass' a translation node back to the user
            // COPY the node, with groups and properties - BUT
            // remove the ID's so - when the node returns they do not overwtrite
            // the original we have filtered out all the data. in the translation job

            if (node.Groups == null)
                throw new ArgumentNullException("Can only clone a fully loaded node");

            // A JSON round trip gives a deep copy, so changing the clone's groups and properties
            // leaves the source node untouched.
            var clone = JsonConvert.DeserializeObject<TranslationNode>(JsonConvert.SerializeObject(node));

            // Clearing the Id and Key makes the clone save as a new row instead of overwriting the
            // original.
            clone.Id = 0;
            clone.Key = Guid.Empty;

            foreach(var prop in clone.Groups.SelectMany(x => x.Properties))
            {
                // Property ids are reset for the same reason, so saving the clone's properties
                // creates new rows.
                prop.Id = 0;
            }

            return clone;
        }

        public override TranslationNodeDto ConvertToDto(TranslationNode model)
        {
            return TranslationNodeMapping.ToDto(model);
        }

        public override TranslationNode ConvertToModel(TranslationNodeDto dto)
        {
            return TranslationNodeMapping.ToModel(dto);
        }

    }
}
