/*
 * Puts a nullable string groupId column on Translate_Jobs, which TranslationJobMapping copies to
 * and from GroupId. The step runs only when the table exists and the column is missing.
 */
using System;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    // adding groupId to the jobs table...
    public class MigrationJobGrouping : MigrationBase
    {
        public MigrationJobGrouping(IMigrationContext context)
            : base(context)
        { }

        public override void Migrate()
        {
            if (TableExists("Translate_Jobs") 
                && ! ColumnExists("Translate_Jobs", "groupId"))
            {
                Create.Column("groupId").OnTable("Translate_Jobs")
                                        .AsString().Nullable()
                                        .Do();
            }
        }
    }
}
