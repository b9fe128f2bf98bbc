/*
 * First step of the plan: creates the five core tables from their DTO definitions. Each table is
 * created only if it is missing, so a database that already has some of them keeps their data and
 * gains only the rest.
 */
using Welvemex.TranslationManager.Core.Persistance.Models;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    public class MigrationCreateTables : MigrationBase
    {
        public MigrationCreateTables(IMigrationContext context)
            : base(context)
        {
        }

        /// <summary>
        /// The tables are created separately with no links checked between them, so their order
        /// here only sets the order in which they appear.
        /// </summary>
        public override void Migrate()
        {
            if (!TableExists("Translate_Job_Nodes"))
            {
                Create.Table<TranslationJobNodeDto>().Do();
            }

            if (!TableExists("Translate_Jobs"))
            {
                Create.Table<TranslationJobDto>().Do();
            }

            if (!TableExists("Translate_Nodes"))
            {
                Create.Table<TranslationNodeDto>().Do();
            }

            if (!TableExists("Translate_Properties"))
            {
                Create.Table<TranslationPropertyDto>().Do();
            }

            if (!TableExists("Translate_Sets"))
            {
                Create.Table<TranslationSetDto>().Do();
            }
        }
    }
}
