/*
 * Adds a nullable string column ignoreDocTypes to Translate_Sets for release 1.0.1. The schema is
 * read first, and the column is created only when the table exists and has no column of that name
 * in any letter case, so a repeated run adds nothing. Down is empty, so the column stays on
 * rollback.
 */
using Welvemex.TranslationManager.Core.Persistance.Schemas;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneZeroOne
{
    [Migration("1.0.1", 1, "TranslationManager")]
    public class MigrationIgnoreDocTypes : MigrationBase
    {
        public MigrationIgnoreDocTypes(ISqlSyntaxProvider sqlSyntax, ILogger logger)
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

            if (tables.InvariantContains("Translate_Sets"))
            {
                if (!columns.Any(x=>x.TableName.InvariantEquals("Translate_Sets") && x.ColumnName.InvariantEquals("ignoreDocTypes")))
                {
                    Create.Column("ignoreDocTypes").OnTable("Translate_Sets")
                        .AsString().Nullable();
                }
            }
        }
    }
}
