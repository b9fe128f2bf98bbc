/*
 * Fills the culture name columns from the older numeric culture ids in the sets, nodes and jobs
 * tables, and also in the site lists inside each set. Each id is resolved with
 * CultureInfo.GetCultureInfo, and any id it cannot resolve is skipped, leaving the name unset. The
 * name columns come from MigrationLCIDToCultureName, which the plan runs just before this step.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using NPoco;
using System.Globalization;
using System.Linq;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    public class MigrateCultureData : MigrationBase
    {
        /// <summary>
        /// Set service used to load each set with its sites and to save the sets whose site culture
        /// names change.
        /// </summary>
        private readonly TranslationSetService setService;

        public MigrateCultureData(IMigrationContext context,
            TranslationSetService setService)
            : base(context)
        {
            this.setService = setService;
        }

        public override void Migrate()
        {
            UpdateCultureIdToName("Translate_Sets", "cultureId", "cultureName");
            UpdateSets();

            UpdateCultureIdToName("Translate_Nodes", "cultureId", "cultureName");

            UpdateCultureIdToName("Translate_Jobs", "sourceCultureId", "sourceCultureName");
            UpdateCultureIdToName("Translate_Jobs", "targetCultureId", "targetCultureName");
        }

        /// <summary>
        /// Only rows whose name column is still NULL are read, so rows already migrated are left
        /// alone and a rerun adds nothing new. The selected id column is aliased as CultureId so
        /// one result class fits every table.
        /// </summary>
        private void UpdateCultureIdToName(string table, string IdCol, string NameCol)
        {
            if (!TableExists(table)) return;

            // get all the ids.
            var sql = $"SELECT Id, {IdCol} as CultureId FROM {table} WHERE {NameCol} IS NULL;";

            var res = Database.Fetch<CultureIdResult>(sql);
            if (res.Any())
            {
                // The parameters are positional: @0 is the row Id and @1 is the culture name,
                // which matches the order of the Execute arguments below.
                var updateSql = $"UPDATE {table} SET {NameCol} = @1 WHERE ID = @0";

                // All updates for the table share one transaction, which is committed by
                // tr.Complete only after the loop ends.
                using (var tr = Database.GetTransaction())
                {
                    foreach (CultureIdResult item in res)
                    {
                        // The empty catch swallows any failure for a single row, such as an
                        // unknown culture id or a failed update. That row keeps a NULL name and
                        // the loop moves on to the next row.
                        try
                        {
                            var curInfo = CultureInfo.GetCultureInfo(item.CultureId);
                            if (curInfo != null)
                            {
                                Database.Execute(updateSql, item.Id, curInfo.Name);
                            }
                        }
                        catch { }
                    }
                    tr.Complete();
                }
            }
        }

        /// <summary>
        /// Sites are kept as JSON inside each set row, so they are fixed through the set service
        /// instead of through SQL. A site gets a name only when it has none and has a positive
        /// culture id.
        /// </summary>
        private void UpdateSets()
        {
            var sets = setService.GetAll();
            foreach (var set in sets)
            {
                bool changed = false;
                foreach (var site in set.Sites)
                {
                    if (string.IsNullOrWhiteSpace(site.CultureName) &&
                        site.CultureId > 0)
                    {
                        try
                        {
                            var curInfo = CultureInfo.GetCultureInfo(site.CultureId);
                            if (curInfo != null)
                            {
                                site.CultureName = curInfo.Name;
                                changed = true;
                            }
                        }
                        catch { }
                    }
                }

                // A set is saved only if at least one of its sites was given a name, which avoids
                // rewriting unchanged sets.
                if (changed)
                {
                    setService.Save(set);
                }
            }
        }

        /// <summary>
        /// Row shape for the id query, holding the row Id and the culture id read from that table.
        /// </summary>
        private class CultureIdResult
        {
            public int Id { get; set; }

            public int CultureId { get; set; }
        }
    }
}
