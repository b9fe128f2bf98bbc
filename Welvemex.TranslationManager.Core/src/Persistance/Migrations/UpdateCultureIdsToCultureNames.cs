/*
 * Fills culture-name columns from stored numeric culture ids across the translation tables.
 * MigrateData drives the work. For each table and id/name column pair it selects rows whose name
 * is null, maps each id through CultureInfo.GetCultureInfo, and writes the name back in one
 * transaction per table. Set sites are instead updated through the set service. Missing tables are
 * skipped, and ids that map to no culture are logged and left unchanged.
 */
using System;
using System.Globalization;
using System.Linq;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using Welvemex.TranslationManager.Core.Trace;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    /// <summary>
    /// Adds caluter names to any culture references in the database
    /// </summary>
    internal class UpdateCultureIdsToCultureNames
    {
        /// <summary>
        /// Gets the Umbraco Database Context
        /// </summary>
        public readonly DatabaseContext Context;

        /// <summary>
        /// Gets the Logger that can be used by migrations
        /// </summary>
        public readonly ILogger logger;

        public UpdateCultureIdsToCultureNames(DatabaseContext databaseContext, ILogger logger)
        {
            this.Context = databaseContext;
            this.logger = logger;
        }

        /// <summary>
        /// Runs the updates in a fixed order, and each call stands alone. A rerun touches only rows
        /// or sites that still have no name.
        /// </summary>
        public void MigrateData()
        {
            this.UpdateCultureIdToName("Translate_Sets", "cultureId", "cultureName");
            // Sites are updated through the set service, which loads and saves whole sets, instead
            // of by direct SQL.
            this.UpdateSetSites();
            this.UpdateCultureIdToName("Translate_Nodes", "cultureId", "cultureName");
            this.UpdateCultureIdToName("Translate_Jobs", "sourceCultureId", "sourceCultureName");
            this.UpdateCultureIdToName("Translate_Jobs", "targetCultureId", "targetCultureName");
            this.UpdateCultureIdToName("Translator_Users", "nodeId", "cultureName");
        }


        /// <summary>
        /// Loads every set and fills CultureName on each site that has none but has a positive
        /// CultureId. A set is saved only when at least one of its sites changed.
        /// </summary>
        private void UpdateSetSites()
        {
            logger.Debug<TranslationManager>("Updating cultureIds in set sites");

            var setService = TranslationManagerContext.Current.SetService;
            var sets = setService.GetAll().ToList();
            logger.Debug<TranslationManager>("Found {0} sets", () => sets.Count);

            foreach (TranslationSet set in sets)
            {
                bool save = false;
                foreach (var site in set.Sites)
                {
                    // Sites that already have a name, or whose id is zero or less, are left alone.
                    // For example, a site with CultureId 1033 and no name gets en-US.
                    if (string.IsNullOrWhiteSpace(site.CultureName) && site.CultureId > 0)
                    {
                        logger.Debug<TranslationManager>("Updating Set {0} Site {1} Culture {2}", () => set.Name, () => site.Id, () => site.CultureId);
                        try
                        {
                            var culInfo = CultureInfo.GetCultureInfo(site.CultureId);
                            if (culInfo != null)
                            {
                                site.CultureName = culInfo.Name;
                                save = true;
                            }
                        }
                        catch
                        {
                            // GetCultureInfo throws for an id that names no culture. The site
                            // keeps its empty name and the loop moves on.
                            logger.Warn<TranslationManager>("Unable to map CultureId {0} to Culture", () => site.CultureId);
                        }
                    }
                }
                if (save)
                {
                    setService.Save(set);
                }
            }
        }

        protected bool TableExists(string tableName)
        {
            return Context.SqlSyntax.GetTablesInSchema(Context.Database).Any(x => x.InvariantEquals(tableName));
        }

        private void UpdateCultureIdToName(string table, string idColumn, string nameColumn)
        {
            if (!TableExists(table))
                return;

            logger.Debug<TranslationManager>("Updating Culture Ids on Table {0} [{1}]", () => table, () => idColumn);

            // Columns are aliased to id and CultureId so Fetch can map rows onto CultureIdResult.
            // Table and column names are concatenated directly into the SQL.
            string sqlFetch = "SELECT id, " + idColumn + " as CultureId FROM " + table + " WHERE " + nameColumn + " is null;";

            using (var database = Context.Database)
            {
                var results = database.Fetch<CultureIdResult>(sqlFetch);
                if (results.Any())
                {
                    logger.Debug<TranslationManager>("Updating {0} CultureIds", () => results.Count());

                    // @0 takes the row id and @1 the culture name, matching the argument order of
                    // the Execute call below.
                    string sqlUpdate = "UPDATE " + table + " SET " + nameColumn + " = @1 WHERE Id = @0";

                    // All updates for one table share this transaction, committed by Complete
                    // after the loop. Rows whose id fails to map are skipped without aborting the
                    // rest.
                    using (var transaction = database.GetTransaction())
                    {
                        foreach (var item in results)
                        {
                            try
                            {
                                var culInfo = CultureInfo.GetCultureInfo(item.CultureId);
                                if (culInfo != null)
                                {
                                    database.Execute(sqlUpdate, item.Id, culInfo.Name);
                                }
                            }
                            catch
                            {
                                logger.Warn<TranslationManager>("Failed to updated Culture for id {0}", () => item.CultureId);
                            }
                        }
                        transaction.Complete();
                    }
                    logger.Debug<TranslationManager>("Updated {0}", () => table);
                }
            }
        }


        private class CultureIdResult
        {
            public int Id { get; set; }
            public int CultureId { get; set; }
        }
    }
}
