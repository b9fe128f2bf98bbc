/*
 * Adds a nullable boolean autoApprove column to Translate_Sets, only when the table exists and
 * lacks the column, so running it again changes nothing. Existing sets get NULL there.
 */
using System;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    public class MigrationAutoApprove : MigrationBase
    {
        public MigrationAutoApprove(IMigrationContext context)
            : base(context)
        { }

        public override void Migrate()
        {
            if (TableExists("Translate_Sets")
                && !ColumnExists("Translate_Sets", "autoApprove"))
            {
                Create.Column("autoApprove").OnTable("Translate_Sets")
                                                      .AsBoolean().Nullable()
                                                      .Do();
            }
        }
    }
}
