/*
 * Remaps old job status codes in Translate_Jobs in migration 0.0.3: 2 becomes 15, 3 becomes 20 and
 * 4 becomes 30. Down is empty, so the remap is not undone.
 */
using Welvemex.TranslationManager.Core.Persistance.Models;

using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneZeroZero
{
    [Migration("0.0.3", 1, "TranslationManager")]
    public class MigrationUpgradeJobStatus : MigrationBase
    {
        public MigrationUpgradeJobStatus(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
        }

        public override void Up()
        {
            Logger.Info<MigrationUpgradeJobStatus>("Upgrading status (from beta one)");
            // No new value equals an old one, so the order of the three updates does not matter
            // and each row is moved at most once.
            Execute.Sql("UPDATE TRANSLATE_JOBS SET Status = 15 where status = 2;");
            Execute.Sql("UPDATE TRANSLATE_JOBS SET Status = 20 where status = 3;");
            Execute.Sql("UPDATE TRANSLATE_JOBS SET Status = 30 where status = 4;");
        }
    }
}
