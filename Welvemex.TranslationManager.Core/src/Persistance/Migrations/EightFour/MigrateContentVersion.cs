/*
 * Umbraco migration that changes the contentVersion column of Translate_Nodes from a
 * uniqueidentifier to a nullable integer. It adds a new int column, sets that column to 0 on every
 * row, drops the old column and renames the new one into place. Existing GUID values are not
 * carried over.
 */
using Welvemex.TranslationManager.Core.Persistance.Models;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.EightFour
{
    public class MigrateContentVersion : MigrationBase
    {
        public MigrateContentVersion(IMigrationContext context)
            : base(context)
        {
        }

        /// <summary>
        /// All three checks must pass before anything runs. A missing table, a missing column, or a
        /// column that is already an integer makes the migration do nothing, so running it a second
        /// time changes nothing.
        /// </summary>
        public override void Migrate()
        {
            // check if the table and column exists first!
            if (TableExists("Translate_Nodes")
                && ColumnExists("Translate_Nodes", "contentVersion")
                && ColumnType("Translate_Nodes", "contentVersion") == "uniqueidentifier")
            {
                // add column
                Alter.Table("Translate_Nodes")
                     .AddColumn("contentVersion2").AsInt32().Nullable()
                     .Do();

                // clear data
                Database.Execute("UPDATE Translate_Nodes SET contentVersion2 = 0");

                // drop column
                Delete.Column("contentVersion")
                      .FromTable("Translate_Nodes")
                      .Do();

                // rename column 
                ReplaceColumn<TranslationNodeDto>("Translate_Nodes", "contentVersion2", "contentVersion");
            }
        }
    }
}
