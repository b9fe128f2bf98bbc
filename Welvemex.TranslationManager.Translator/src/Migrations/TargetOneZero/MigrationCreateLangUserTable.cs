using System;
using System.Linq;
using Welvemex.TranslationManager.Translator.Users;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Translator.Migrations.TargetOneZero
{
    /// <summary>
    /// creates the table that links users to the languages they can work on.
    /// </summary>
    public class MigrationCreateLangUserTable : MigrationBase
    {

        /// <summary>
        /// Creates the user to language table at version 0.0.4 of the Translator product, as step 1
        /// of that version.
        /// </summary>
        public MigrationCreateLangUserTable(IMigrationContext context)
            : base(context) { }

        /// <summary>
        /// The table check lets Down run even when the table was never created.
        /// </summary>
        public void Down()
        {
            if (TableExists("Translator_Users"))
            {
                Delete.Table("Translator_Users");
            }
        }

        public override void Migrate()
        {
            try
            {
                Logger.Info<Translator>("Running Up Migration");

                // The existence check lets Up run again on a database that already has the table.
                if (!TableExists("Translator_Users"))
                {
                    Create.Table<LanguageUser>().Do();
                }
                Logger.Info<Translator>("Migration Ran");
            }
            catch (Exception ex)
            {
                // Errors are logged and thrown on, so the runner does not record the migration as
                // done when the table was not made.
                Logger.Error<Translator>(ex, "Error: {0}", ex.Message);
                throw;
            }
        }
    }
}
