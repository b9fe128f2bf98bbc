/*
 * Umbraco migration step that creates the translation tables from their DTO definitions, checking
 * each table name first, so a database that already has some of the tables gets only the missing
 * ones.
 */
using Welvemex.TranslationManager.Core.Persistance.Models;
using Umbraco.Core;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.EightZero
{
    public class MigrationCreateTables : MigrationBase
    {
        public MigrationCreateTables(IMigrationContext context)
           : base(context)
        {
        }

        public override void Migrate()
        {
            // Each name checked here must match the table name its DTO declares, or an existing
            // table goes undetected and it is created a second time.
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
