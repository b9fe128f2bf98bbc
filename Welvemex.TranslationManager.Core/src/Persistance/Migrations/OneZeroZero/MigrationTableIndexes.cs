/*
 * Adds a non-clustered ascending index, IX_propertyNodeKey, on Translate_Properties.nodeKey in
 * migration 0.0.5. Up skips creation when an index with that name is already defined, and Down
 * leaves the index in place.
 */
using System.Linq;

using Welvemex.TranslationManager.Core.Persistance.Models;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneZeroZero
{
    [Migration("0.0.5", 1, "TranslationManager")]
    public class MigrationTableIndexes : MigrationBase
    {
        public MigrationTableIndexes(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
            // don't drop existing indexes..
        }

        public override void Up()
        {
            // Only the second tuple item, the index name, is kept. An index with this name on any
            // table therefore blocks creation.
            var definedIndexes = SqlSyntax.GetDefinedIndexes(Context.Database).Select(x => x.Item2).ToArray();
            if (definedIndexes.InvariantContains("IX_propertyNodeKey") == false)
            {
                Create.Index("IX_propertyNodeKey").OnTable("Translate_Properties")
                    .OnColumn("nodeKey")
                    .Ascending()
                    .WithOptions()
                    .NonClustered();
            }
        }
    }
}
