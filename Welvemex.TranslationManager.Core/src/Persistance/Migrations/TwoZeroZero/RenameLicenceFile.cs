/*
 * Renames the licence file under ~/config from translateplus.licence.config to
 * translationManager.licence.config in migration 2.0.0. Nothing happens when the old file is
 * absent. Any failure is logged rather than thrown, so a failed rename does not stop the migration
 * run.
 */
using System;
using System.IO;

using Umbraco.Core.IO;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.TwoZeroZero
{
    [Migration("2.0.0", 1, "TranslationManager")]
    public class RenameLicenceFile : MigrationBase
    {
        public RenameLicenceFile(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
        }

        public override void Up()
        {
            try
            {
                var oldFile = IOHelper.MapPath("~/config/translateplus.licence.config");
                if (File.Exists(oldFile))
                {
                    // File.Move throws if the target file already exists. The catch below turns
                    // that into a warning asking for a manual rename, plus an error entry with the
                    // exception.
                    File.Move(oldFile, IOHelper.MapPath("~/config/translationManager.licence.config"));
                    Logger.Debug<TranslationManager>("Licence File renamed");
                }
            }
            catch (Exception ex)
            {
                Logger.Warn<TranslationManager>("Cannot rename the existing licence file, you should rename the file from translateplus.licence.config to translationmanager.licence.config");
                Logger.Error<TranslationManager>("Rename Fail:", ex);
            }
        }
    }
}
