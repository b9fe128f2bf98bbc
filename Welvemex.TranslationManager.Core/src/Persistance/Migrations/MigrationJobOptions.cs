/*
 * Puts a nullable options column of up to 2048 characters on Translate_Jobs, where the job mapping
 * keeps JobOptions as JSON text, so serialised options must stay within that length. The step is
 * skipped if the table is absent or already has the column.
 */
using System;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    // add options field to job table...
    public class MigrationJobOptions : MigrationBase
    {
        public MigrationJobOptions(IMigrationContext context)
            : base(context)
        { }

        public override void Migrate()
        {
            if (TableExists("Translate_Jobs")
                && ! ColumnExists("Translate_Jobs", "options"))
            {
                Create.Column("options").OnTable("Translate_Jobs")
                                        .AsString(2048).Nullable()
                                        .Do();
            }
        }
    }
}
