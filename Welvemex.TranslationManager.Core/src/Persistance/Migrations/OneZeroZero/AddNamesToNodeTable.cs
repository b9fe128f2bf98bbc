/*
 * Adds two nullable string columns, masterNodeName and targetNodeName, to Translate_Nodes as step
 * 0.0.7 of the TranslationManager migrations. Up reads the table and column lists once and adds
 * each column only if the table exists and lacks it, so a second run changes nothing. Down is
 * empty, so rolling back leaves both columns in place.
 */
using System.Linq;

using Welvemex.TranslationManager.Core.Persistance.Models;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneZeroZero
{
    [Migration("0.0.7", 1, "TranslationManager")]
    public class AddNamesToNodeTable : MigrationBase
    {
        public AddNamesToNodeTable(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
        }

        public override void Up()
        {
            var existingTables = SqlSyntax.GetTablesInSchema(Context.Database).ToArray();
            var columns = SqlSyntax.GetColumnsInSchema(Context.Database).ToArray();

            if (existingTables.InvariantContains("Translate_Nodes"))
            {
                // Table and column names are compared without regard to case, so a column stored
                // as MasterNodeName also counts as present.
                if (!columns.Any(x => x.TableName.InvariantEquals("Translate_Nodes") && x.ColumnName.InvariantEquals("masterNodeName")))
                {
                    Create.Column("masterNodeName").OnTable("Translate_Nodes").AsString().Nullable();
                }

                if (!columns.Any(x => x.TableName.InvariantEquals("Translate_Nodes") && x.ColumnName.InvariantEquals("targetNodeName")))
                {
                    Create.Column("targetNodeName").OnTable("Translate_Nodes").AsString().Nullable();
                }
            }
        }
    }
}
