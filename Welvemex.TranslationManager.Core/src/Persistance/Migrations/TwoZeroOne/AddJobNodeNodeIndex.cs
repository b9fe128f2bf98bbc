/*
 * Adds a non-clustered ascending index, IX_TranslateJobNodes_Nodes, on the nodeId column of
 * Translate_Job_Nodes in migration 2.0.2. It is skipped when an index of that name already exists,
 * and Down does nothing.
 */
using System.Linq;

using Welvemex.TranslationManager.Core.Persistance.Models;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.TwoZeroOne
{
    [Migration("2.0.2", 1, "TranslationManager")]
    public class AddJobNodeNodeIndex : MigrationBase
    {
        public AddJobNodeNodeIndex(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
            // no need
        }

        public override void Up()
        {
            var definedIndexes = SqlSyntax.GetDefinedIndexes(Context.Database).Select(x => x.Item2).ToArray();
            // Only the index name is checked, not its table or column, so any index carrying this
            // name also stops creation.
            if (definedIndexes.InvariantContains("IX_TranslateJobNodes_Nodes") == false)
            {
                Create.Index("IX_TranslateJobNodes_Nodes").OnTable("Translate_Job_Nodes").OnColumn("nodeId").Ascending().WithOptions().NonClustered();
            }
        }
    }
}
