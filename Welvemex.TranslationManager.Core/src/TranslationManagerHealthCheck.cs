/*
 * Adds an Umbraco health check that counts three kinds of leftover translation data with SQL.
 * Orphaned nodes have a status above 0 and belong to no job, work items have status -1, and stray
 * properties have a nodeKey that matches no node. GetStatus runs each query and returns a warning
 * with the count and cleanup actions, or a success. ExecuteAction runs the chosen query again and
 * deletes each returned id through the node service. All text comes from localized keys under
 * translateHealthCheck/.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Web;
using Umbraco.Web.HealthCheck;

namespace Welvemex.TranslationManager.Core
{
    [HealthCheck("19ABAFD1-5CB8-43A3-8C74-422F5A8A22C8", "Translation Manager Health Checks",
    Description = "Check the status of translation nodes and properties",
    Group = "Translation Manager")]
    public class TranslationManagerHealthCheck : HealthCheck
    {
        /// <summary>
        /// Selects nodes with a status above 0 whose id appears in no job's node list.
        /// </summary>
        const string orphanSql = "SELECT id FROM Translate_Nodes where Id NOT IN (SELECT nodeId from TRANSLATE_JOB_NODES) AND STATUS > 0";
        /// <summary>
        /// Properties are tied to nodes by key, not id, so this finds properties whose node row is
        /// gone.
        /// </summary>
        const string propertySql = "SELECT id FROM TRANSLATE_PROPERTIES where nodeKey not in (SELECT [Key] from Translate_Nodes);";
        const string workItemSql = "SELECT id FROM Translate_Nodes where Status = -1;";
        const string closedJobSql = "SELECT id From Translate_Job where Status >= 20;";
        const string JobsMissingTargetSql = "SELECT id FROM Translate_Job where TargetCultureName is null";

        private readonly Umbraco.Core.Services.ILocalizedTextService textService;
        private readonly Umbraco.Core.DatabaseContext databaseContext;

        public TranslationManagerHealthCheck(HealthCheckContext healthCheckContext) 
            : base(healthCheckContext)
        {
            textService = healthCheckContext.ApplicationContext.Services.TextService;
            databaseContext = healthCheckContext.ApplicationContext.DatabaseContext;

            // Action aliases must match the switch in ExecuteAction and the prefixes GetNodes
            // filters on.
            actions = new List<HealthCheckAction>
            {
                new HealthCheckAction("Orphaned", Id)
                {
                    Name = textService.Localize("translateHealthCheck/orphanCheck")
                },
                new HealthCheckAction("WorkItems", Id)
                {
                    Name = textService.Localize("translateHealthCheck/workingCheck")
                },
                new HealthCheckAction("Properties", Id)
                {
                    Name = textService.Localize("translateHealthCheck/propertyCheck")
                }
            };

        }

        List<HealthCheckAction> actions;

        /// <summary>
        /// Execute the action
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public override HealthCheckStatus ExecuteAction(HealthCheckAction action)
        {
            // An alias outside the three known ones returns null.
            switch (action.Alias)
            {
                case "Orphaned":
                    return Clean(orphanSql, TranslationManagerContext.Current.NodeService.Delete, "orphanClean");

                case "WorkItems":
                    return Clean(workItemSql, TranslationManagerContext.Current.NodeService.Delete, "workingClean");

                case "Properties":
                    // Property rows are removed with DeleteProperty, since these ids come from the
                    // properties table.
                    return Clean(propertySql, TranslationManagerContext.Current.NodeService.DeleteProperty, "propertyClean");
            }

            return null;
        }

        /// <summary>
        /// Get the status for this health check
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// We're checking for orphan nodes (I.e., nodes not belonging to a translation job)
        /// and excess nodes in the working table (I.e., nodes that are half-created, but the
        /// user has closed the browser before confirming the translation creation)
        /// </remarks>
        public override IEnumerable<HealthCheckStatus> GetStatus()
        {
            // return values
            return new List<HealthCheckStatus>
            {
              // orphan
              GetNodes(orphanSql, "orphan", "orphaned"),
              // work
              GetNodes(workItemSql, "working", "WorkItems"),
              // property
              GetNodes(propertySql, "property", "Properties")
            };
        }

        /// <summary>
        /// get the status result for a give sql
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="title"></param>
        /// <param name="actionAlias"></param>
        /// <returns></returns>
        private HealthCheckStatus GetNodes(string sql, string title, string actionAlias)
        {
            // Each query must return a single integer id column, fetched as ints.
            var items = this.databaseContext.Database.Fetch<int>(sql).ToArray();
            // The title builds keys such as translateHealthCheck/orphanTitle, with Fail and Pass
            // variants below.
            var status = new HealthCheckStatus(textService.Localize("translateHealthCheck/" + title + "Title"));

            if (items.Length > 0)
            {
                status.ResultType = StatusResultType.Warning;
                // The row count is passed as the single token of the localized fail message.
                status.Description = textService.Localize("translateHealthCheck/" + title + "Fail", new[] { items.Length.ToString() });
                // Matching ignores case, so "orphaned" from GetStatus picks up the action with
                // alias "Orphaned".
                status.Actions = actions.Where(x => x.Alias.InvariantStartsWith(actionAlias));
            }
            else
            {
                status.ResultType = StatusResultType.Success;
                status.Description = textService.Localize("translateHealthCheck/" + title + "Pass");
            }

            return status;
        }

        /// <summary>
        /// clean the nodes and return a status
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="deleteMethod"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private HealthCheckStatus Clean(string sql, Action<int> deleteMethod, string message)
        {
            // The query runs again at action time, so rows created or removed since the status
            // check are included as they now are.
            var items = this.databaseContext.Database.Fetch<int>(sql).ToArray();
            if (items.Length > 0)
            {
                foreach (var item in items)
                {
                    deleteMethod(item);
                }
            }

            // The message is returned however many rows were deleted, including none.
            return new HealthCheckStatus(textService.Localize("translateHealthCheck/" + message));
        }
    }
}
