/*
 * Adds a nullable boolean isDictionary column to Translate_Nodes for release 1.1.2. The step runs
 * only when the Translate_Jobs table exists, and then only if Translate_Nodes has no isDictionary
 * column yet, so running it again adds nothing. Down does nothing.
 */
using Welvemex.TranslationManager.Core.Persistance.Schemas;
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneOneTwo
{
    [Migration("1.1.2", 1, "TranslationManager")]
    public class MigrationAddNodeDictionaryFlag : MigrationBase
    {
        public MigrationAddNodeDictionaryFlag(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
        }

        public override void Up()
        {
            var tables = SqlSyntax.GetTablesInSchema(Context.Database).ToArray();
            var columns = SqlSyntax.GetColumnsInSchema(Context.Database).ToArray();

            if (tables.InvariantContains("Translate_Jobs"))
            {
                // Existing rows get null in the new column, because it is created nullable and no
                // default is set.
                if (!columns.Any(x=>x.TableName.InvariantEquals("Translate_Nodes") && x.ColumnName.InvariantEquals("isDictionary")))
                {
                    Create.Column("isDictionary").OnTable("Translate_Nodes")
                        .AsBoolean().Nullable();
                }
            }
        }
    }
}
