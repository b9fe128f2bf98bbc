/*
 * Adds a nullable boolean autoSend column to Translate_Sets in migration 0.0.6 and fills it for
 * every existing row. The column is created and the rows are filled only when the table exists and
 * lacks the column, so a second run does not reset values set since.
 */
using System.Linq;
using Welvemex.TranslationManager.Core.Persistance.Models;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneZeroZero
{
    [Migration("0.0.6", 1, "TranslationManager")]
    public class MigrationAutoSend : MigrationBase
    {
        public MigrationAutoSend(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
            
        }

        public override void Down()
        {

        }

        public override void Up()
        {
            var existingTables = SqlSyntax.GetTablesInSchema(Context.Database).ToArray();
            if (existingTables.InvariantContains("Translate_Sets"))
            {
                if (!SqlSyntax.GetColumnsInSchema(Context.Database).ToArray().Any(x => x.TableName.InvariantEquals("Translate_Sets") && x.ColumnName.InvariantEquals("autoSend")))
                {
                    Create.Column("autoSend").OnTable("Translate_Sets").AsBoolean().Nullable();
                    // Runs right after the column is created, so rows that predate it read false
                    // rather than null.
                    Execute.Sql("UPDATE [Translate_Sets] SET autoSend = 'false';");
                }
            }

        }
    }
}
