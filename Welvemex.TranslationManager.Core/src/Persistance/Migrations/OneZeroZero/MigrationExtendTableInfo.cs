/*
 * Extends two tables in migration 0.0.4. Translate_Jobs gains a nullable guid setKey and a
 * nullable string translator, and Translate_Nodes gains a nullable int writerId. Each column is
 * added only when its table exists and the column is not already listed, so repeating the step
 * adds nothing. Down is empty.
 */
using System;
using System.Linq;

using Welvemex.TranslationManager.Core.Persistance.Models;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneZeroZero
{
    [Migration("0.0.4", 1, "TranslationManager")]
    public class MigrationExtendTableInfo : MigrationBase
    {
        public MigrationExtendTableInfo(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
        }

        public override void Up()
        {
            var existingTables = SqlSyntax.GetTablesInSchema(Context.Database).ToArray();
            // Columns for every table are fetched once and filtered in memory for each check. The
            // snapshot is taken before any column is created, so it does not include columns added
            // during this run.
            var columns = SqlSyntax.GetColumnsInSchema(Context.Database).ToArray();

            if (existingTables.InvariantContains("Translate_Jobs"))
            {
                if (!columns.Any(x => x.TableName.InvariantEquals("Translate_Jobs") && x.ColumnName.InvariantEquals("setKey")))
                {
                    Create.Column("setKey").OnTable("Translate_Jobs").AsGuid().Nullable();
                }

                if (!columns.Any(x => x.TableName.InvariantEquals("Translate_Jobs") && x.ColumnName.InvariantEquals("translator")))
                {
                    Create.Column("translator").OnTable("Translate_Jobs").AsString().Nullable();
                }
            }

            if (existingTables.InvariantContains("Translate_Nodes"))
            {
                if (!columns.Any(x => x.TableName.InvariantEquals("Translate_Nodes") && x.ColumnName.InvariantEquals("writerId")))
                {
                    Create.Column("writerId").OnTable("Translate_Nodes").AsInt32().Nullable();
                }
            }
        }
    }
}
