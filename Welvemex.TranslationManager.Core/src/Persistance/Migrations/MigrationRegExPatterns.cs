/*
 * Puts a nullable boolean regExProperties column on Translate_Sets when the table exists without
 * it. Existing sets get NULL in that column, and running the step again adds nothing.
 */
using System;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    // adding regExProperties to the sets table...
    public class MigrationRegExPatterns : MigrationBase
    {
        public MigrationRegExPatterns(IMigrationContext context)
            : base(context)
        { }

        public override void Migrate()
        {
            if (TableExists("Translate_Sets")
                && ! ColumnExists("Translate_Sets", "regExProperties"))
            {
                Create.Column("regExProperties").OnTable("Translate_Sets")
                                        .AsBoolean().Nullable()
                                        .Do();
            }
        }
    }
}
