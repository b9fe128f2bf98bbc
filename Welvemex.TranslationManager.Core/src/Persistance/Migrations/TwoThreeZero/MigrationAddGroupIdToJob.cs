/*
 * Adds a nullable string groupId column to Translate_Jobs for release 2.3.0. Tables and columns
 * are listed from the live schema, and the column is created only when Translate_Jobs exists and
 * lacks groupId (compared case-insensitively), so an upgraded database is left unchanged. Down
 * does nothing, so the column remains after rollback.
 */
using Welvemex.TranslationManager.Core.Persistance.Schemas;
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.TwoThreeZero
{
    [Migration("2.3.0", 1, "TranslationManager")]
    public class MigrationAddGroupIdToJob : MigrationBase
    {
        public MigrationAddGroupIdToJob(ISqlSyntaxProvider sqlSyntax, ILogger logger)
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
                if (!columns.Any(x=>x.TableName.InvariantEquals("Translate_Jobs") && x.ColumnName.InvariantEquals("groupId")))
                {
                    Create.Column("groupId").OnTable("Translate_Jobs")
                        .AsString().Nullable();
                }
            }
        }
    }
}
