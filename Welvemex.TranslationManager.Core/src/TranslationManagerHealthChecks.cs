/*
 * Adds an Umbraco health check that finds leftover rows in the translation tables and can delete
 * them. Six SQL queries each pair with an action alias. GetStatus runs every query and reports a
 * warning with the row count, plus the matching fix action, when any ids come back. ExecuteAction
 * runs the same query again and passes each id to the matching service delete method. Both paths
 * read ids through GetItems inside a newly created scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Services;
using Umbraco.Core.Scoping;
using Umbraco.Web.HealthCheck;

using Welvemex.TranslationManager.Core.Services;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core
{
    /// <summary>
    ///  check for outstanding TranslationManager nodes that
    ///  don't have any jobs attached.
    /// </summary>
    [HealthCheck("9250AAA0-B6E6-4891-914E-E2BA7767ECCE", "Translation Manager Heath Checks",
        Description = "Check the status of translation nodes and properies",
        Group = "Translations")]
    public class TranslationManagerHealthChecks : HealthCheck
    {
        /// <summary>
        /// Nodes with Status above 0 that no Translate_Job_Nodes row points to by nodeId.
        /// </summary>
        private const string orphanSql = "SELECT id FROM Translate_Nodes " +
            "where Id NOT IN (SELECT nodeId from TRANSLATE_JOB_NODES) AND STATUS > 0";

        /// <summary>
        /// Properties whose nodeKey matches no node Key.
        /// </summary>
        private const string propertySql = "SELECT id FROM TRANSLATE_PROPERTIES " +
            "where nodeKey not in (SELECT [Key] from Translate_Nodes);";

        /// <summary>
        /// workItemSql selects nodes with Status -1. createdJobSql selects jobs with Status 0.
        /// </summary>
        private const string workItemSql = "SELECT id FROM Translate_Nodes where Status = -1;";
        private const string createdJobSql = "SELECT id FROM Translate_Jobs where Status = 0";

        /// <summary>
        /// Nodes with Status below 4 whose setKey matches no set Key.
        /// </summary>
        private const string noSetNodesSql = "SELECT id FROM Translate_Nodes "
            + "WHERE STATUS < 4 AND setKey not in (SELECT [Key] from Translate_Sets);";

        /// <summary>
        /// Audit rows whose JobId matches no job.
        /// </summary>
        private const string oldHistorySql = "SELECT id FROM Translate_Audit " +
            "WHERE JobId not in (SELECT Id from Translate_Jobs)";

        
        private readonly ILocalizedTextService textService;
        private readonly IScopeAccessor scopeAccessor;
        private readonly IScopeProvider scopeProvider;

        private readonly List<HealthCheckAction> actions;

        private readonly TranslationNodeService nodeService;
        private readonly TranslationJobService jobService;
        private readonly TranslationAuditService auditService;
        private readonly IProfilingLogger logger;

        public TranslationManagerHealthChecks(
            IScopeProvider scopeProvider,
            IScopeAccessor scopeAccessor,
            ILocalizedTextService textService,
            IProfilingLogger logger,
            TranslationNodeService nodeService,
            TranslationJobService jobService,
            TranslationAuditService auditService)
        {
            this.scopeAccessor = scopeAccessor;
            this.scopeProvider = scopeProvider;

            this.textService = textService;

            this.nodeService = nodeService;
            this.jobService = jobService;
            this.auditService = auditService;
            this.logger = logger;

            // Each alias is also the title prefix that GetNodes filters on, and the case that
            // ExecuteAction switches on. All three must match for a fix button to appear and work.
            actions = new List<HealthCheckAction>
            {
                new HealthCheckAction("orphan", Id) { Name = textService.Localize("translateHealthCheck/orphanCheck") },
                new HealthCheckAction("working", Id) { Name = textService.Localize("translateHealthCheck/workingCheck") },
                new HealthCheckAction("property", Id) { Name = textService.Localize("translateHealthCheck/propertyCheck")},
                new HealthCheckAction("job", Id) { Name = textService.Localize("translateHealthCheck/jobCheck")},
                new HealthCheckAction("noSet", Id) { Name = textService.Localize("translateHealthCheck/noSetCheck")},
                new HealthCheckAction("oldHistory", Id) { Name = textService.Localize("translateHealthCheck/oldHistoryCheck") }

            };
        }

        

        /// <summary>
        /// Each case pairs a query with the delete method for that kind of row, and with a
        /// localisation key for the result text. An alias that matches no case returns null.
        /// </summary>
        public override HealthCheckStatus ExecuteAction(HealthCheckAction action)
        {
            // called for the fix button ...
            switch (action.Alias)
            {
                case "orphan":
                    return Clean(orphanSql, nodeService.Delete, "orphanClean");
                case "working":
                    return Clean(workItemSql, nodeService.Delete, "workingClean");
                case "property":
                    return Clean(propertySql, nodeService.DeleteProperty, "propertyClean");
                case "job":
                    return Clean(createdJobSql, jobService.Delete, "jobClean");
                case "noSet":
                    return Clean(noSetNodesSql, nodeService.Delete, "noSetClean");
                case "oldHistory":
                    return Clean(oldHistorySql, auditService.Delete, "oldHistoryClean");

            }
            return null;
        }

        /// <summary>
        /// Lazy iteration: each query runs only when the caller reaches its status.
        /// </summary>
        public override IEnumerable<HealthCheckStatus> GetStatus()
        {
            yield return GetNodes("orphan", orphanSql);
            yield return GetNodes("working", workItemSql);
            yield return GetNodes("property", propertySql);
            yield return GetNodes("job", createdJobSql);
            yield return GetNodes("noSet", noSetNodesSql);
            yield return GetNodes("oldHistory", oldHistorySql);
        }


        /// <summary>
        /// Example: if orphanSql returns 3 ids, the status is a Warning. "3" is passed as the token
        /// to the orphanFail text, and the "orphan" action is attached. If no rows come back, it is
        /// a Success with the Pass text and no actions.
        /// </summary>
        private HealthCheckStatus GetNodes(string title, string sql)
        {
            var status = new HealthCheckStatus(textService.Localize("translateHealthCheck/" + title + "Title"));

            var results = GetItems(sql).ToArray();

            if (results.Length > 0)
            {
                status.ResultType = StatusResultType.Warning;
                status.Description = textService.Localize("translateHealthCheck/" + title + "Fail", new string[] { results.Length.ToString() });
                status.Actions = actions.Where(x => x.Alias.InvariantStartsWith(title));
            }
            else
            {
                status.ResultType = StatusResultType.Success;
                status.Description = textService.Localize("translateHealthCheck/" + title + "Pass");
            }

            return status;
        }


        /// <summary>
        /// The query is re-run at click time, so rows that changed since the status check are
        /// deleted as they are now. Ids are deleted one at a time through the delegate. The
        /// returned status only carries the localised message, and no result type is set.
        /// </summary>
        private HealthCheckStatus Clean(string sql, Action<int> deleteMethod, string message)
        {
            var results = GetItems(sql).ToArray();
            if (results is object && results.Length > 0)
            {
                logger.Info<TranslationManagerHealthChecks>("Performing {actionName} Action, {count} items to delete", message, results.Length);
                foreach (var id in results)
                {
                    deleteMethod(id);
                }
            }

            return new HealthCheckStatus(textService.Localize("translateHealthCheck/" + message));
        }


        private IEnumerable<int> GetItems(string sql)
        {
            // Creating the scope is what makes AmbientScope available. Fetch returns a list that
            // is filled before the scope is disposed, so callers can enumerate it afterwards. The
            // scope is never completed, which suits a read-only query.
            using (var scope = scopeProvider.CreateScope())
            {
                return scopeAccessor.AmbientScope.Database
                    .Fetch<int>(sql);
            }
        }
    }
}
