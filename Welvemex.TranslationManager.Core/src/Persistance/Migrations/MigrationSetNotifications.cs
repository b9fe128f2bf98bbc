/*
 * Creates the Translate_Sets_Notifications table from TranslationSetNotificationsDto, unless a
 * table of that name already exists.
 */
using Umbraco.Core.Migrations;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    public class MigrationSetNotifications : MigrationBase
    {
        public MigrationSetNotifications(IMigrationContext context)
            : base(context)
        { }

        public override void Migrate()
        {
            if( !TableExists("Translate_Sets_Notifications"))
            {
                Create.Table<TranslationSetNotificationsDto>().Do();
            }
        }
    }
}
