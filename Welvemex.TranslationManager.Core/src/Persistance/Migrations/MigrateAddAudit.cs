/*
 * Migration step that creates the Translate_Audit table from the TranslationAuditItemDto
 * definition, skipping the step when the table already exists.
 */
using Welvemex.TranslationManager.Core.Persistance.Models;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    public class MigrateAddAudit : MigrationBase
    {
        public MigrateAddAudit(IMigrationContext context)
            : base(context)
        { }

        public override void Migrate()
        {
            if (!TableExists("Translate_Audit"))
            {
                Create.Table<TranslationAuditItemDto>().Do();
            }
        }
    }
}
