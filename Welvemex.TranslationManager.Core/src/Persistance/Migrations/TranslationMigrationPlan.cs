/*
 * Declares the ordered migration chain that Umbraco runs under the plan name "TranslationManager",
 * starting from the empty state of a fresh install. Each To step names the state reached after
 * that migration. Umbraco records the last state reached and on later runs applies only the steps
 * after it.
 */
using Welvemex.TranslationManager.Core.Persistance.Migrations.EightFour;
using Umbraco.Core.Migrations;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    public class TranslationMigrationPlan : MigrationPlan
    {
        public TranslationMigrationPlan()
            : base("TranslationManager")
        {
            From(string.Empty)
                .To<MigrationCreateTables>("Intialized-8.0")
                .To<MigrationAutoApprove>("AutoApprove-8.1")
                .To<MigrationJobOptions>("JobOptions-8.1")
                .To<MigrationJobGrouping>("JobGrouping-8.1.1")
                .To<MigrationSetNotifications>("SetNotifications-8.1.1")
                .To<MigrationLCIDToCultureName>("CultureMigration-8.2.0")
                .To<MigrateCultureData>("CultureDataMigration-8.2.0")
                .To<MigrateContentVersion>("ContentVersionMigration-8.4.0")
                .To<MigrateAddAudit>("ContentAuditTables-8.5.0")
                .To<MigrationRegExPatterns>("RegExPatterns-8.7.0")
                ;
        }
    }
}
