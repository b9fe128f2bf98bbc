/*
 * Adds a nullable string column, multiProperties, to Translate_Sets in migration 2.0.3. The column
 * is created only when the table exists and no column of that name is found (compared
 * case-insensitively), so a second run adds nothing. Down leaves the column in place.
 */
using System.Linq;
using Welvemex.TranslationManager.Core.Persistance.Models;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.TwoZeroOne
{
    [Migration("2.0.3", 1, "TranslationManager")]
    public class AddMuliLingualPropertyToSet : MigrationBase
    {
        public AddMuliLingualPropertyToSet(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
            // no need
        }

        public override void Up()
        {
            var existingTables = SqlSyntax.GetTablesInSchema(Context.Database).ToArray();

            if (existingTables.InvariantContains("Translate_Sets"))
            {
                // Unlike the table list, the column list is fetched only after the table is known
                // to exist.
                if (!SqlSyntax.GetColumnsInSchema(Context.Database).ToArray().Any(x => x.TableName.InvariantEquals("Translate_Sets") && x.ColumnName.InvariantEquals("multiProperties")))
                {
                    Create.Column("multiProperties").OnTable("Translate_Sets").AsString().Nullable();
                }
            }
        }
    }
}
