/*
 * Adds two nullable columns for release 1.4.0: a Guid contentVersion on Translate_Nodes and an int
 * userId on Translate_Jobs. Each migration reads the schema first and creates its column only when
 * the table exists and the column is not there yet, so running it again on an upgraded database
 * changes nothing. Down is empty in both, so neither column is removed on rollback.
 */
using Welvemex.TranslationManager.Core.Persistance.Schemas;
using Welvemex.TranslationManager.Core.Services;
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneOneFour
{
    [Migration("1.4.0", 1, "TranslationManager")]
    public class AddContentVersionColumn : MigrationBase
    {
        public AddContentVersionColumn(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {

        }

        public override void Up()
        {
            // The schema is read once into arrays, so the table and column checks below work on an
            // in-memory snapshot. Name comparisons are case-insensitive.
            var tables = SqlSyntax.GetTablesInSchema(Context.Database).ToArray();
            var columns = SqlSyntax.GetColumnsInSchema(Context.Database).ToArray();

            if (tables.InvariantContains("Translate_Nodes"))
            {
                if (!columns.Any(x=>x.TableName.InvariantEquals("Translate_Nodes") && x.ColumnName.InvariantEquals("contentVersion")))
                {
                    Create.Column("contentVersion").OnTable("Translate_Nodes")
                        .AsGuid().Nullable();
                }
            }
        }
    }


    [Migration("1.4.0", 1, "TranslationManager")]
    public class MigrationAddUserIdToJob : MigrationBase
    {
        public MigrationAddUserIdToJob(ISqlSyntaxProvider sqlSyntax, ILogger logger)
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
                // This uses the same guard as the contentVersion migration: a database that
                // already has userId, in any letter case, is left untouched.
                if (!columns.Any(x=>x.TableName.InvariantEquals("Translate_Jobs") && x.ColumnName.InvariantEquals("userId")))
                {
                    Create.Column("userId").OnTable("Translate_Jobs")
                        .AsInt32().Nullable();
                }
            }
        }
    }
}
