/*
 * Adds nullable string columns for culture names: source and target names on Translate_Jobs, and
 * one name each on Translate_Nodes and Translate_Sets. A table that is missing is skipped.
 * MigrateCultureData runs next in the plan and fills these columns from the numeric ids.
 */
using System;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    public class MigrationLCIDToCultureName : MigrationBase
    {
        public MigrationLCIDToCultureName(IMigrationContext context)
            : base(context)
        { }

        public override void Migrate()
        {
            if (TableExists("Translate_Jobs"))
            {
                CreateIfMissing("Translate_Jobs", "sourceCultureName");
                CreateIfMissing("Translate_Jobs", "targetCultureName");
            }

            if (TableExists("Translate_Nodes"))
            {
                CreateIfMissing("Translate_Nodes", "cultureName");
            }

            if (TableExists("Translate_Sets"))
            {
                CreateIfMissing("Translate_Sets", "cultureName");
            }
        }

        /// <summary>
        /// The column is added only when it is absent, so a partly applied run can be repeated
        /// without error.
        /// </summary>
        private void CreateIfMissing(string tableName, string columnName)
        {
            if (!ColumnExists(tableName, columnName))
                Create.Column(columnName)
                      .OnTable(tableName)
                      .AsString()
                      .Nullable()
                      .Do();
        }
    }
}
