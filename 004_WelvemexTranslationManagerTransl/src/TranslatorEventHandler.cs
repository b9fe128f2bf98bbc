using Welvemex.TranslationManager.Core.Persistance.Migrations;
using Semver;
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;

namespace Welvemex.TranslationManager.Translator
{
    public class TranslatorEventHandler : ApplicationEventHandler
    {
        /// <summary>
        /// Startup order matters: the section must exist before migrations try to give it to the
        /// default user, and the context is set last.
        /// </summary>
        protected override void ApplicationStarted(UmbracoApplicationBase umbracoApplication, 
                                ApplicationContext applicationContext)
        {
			// rather than getting all complicated with config
			// sections are "surfaced" inside TM itself. we just need to make sure it is there
			// if it isn't then we add it.
	        if (applicationContext.Services.SectionService.GetByAlias(Translator.alias) == null)
	        {
		        // The number passed last is the section's sort order in the admin menu.
		        applicationContext.Services.SectionService
			        .MakeNew("Translator", Translator.alias, "icon-re-post", 16);
	        }

			// ok if we are using this - we need to make sure
	        // the translations manager tables are updated.
            ApplyMigrations(applicationContext, "Translator", new SemVersion(0, 0, 4));

            // Runs even when migrations fail or are skipped, so the service is always bound to the
            // live database context.
            TranslatorContext.EnsureContext(applicationContext.DatabaseContext, applicationContext.ProfilingLogger.Logger);
	        
        }

        /// <summary>
        ///  run any TM table migrations
        ///  most of the migrations will be empty (because TM itself does all the work to keep 
        ///  the tables updated) but should any tables need to have work done in them that TM
        ///  does not do - this is where we do it.
        /// </summary>
        /// <param name="applicationContext">umbraco application context </param>
        /// <param name="productName">product name ('translator')</param>
        /// <param name="targetVersion">target install version (this version of the package)</param>
        private void ApplyMigrations(ApplicationContext applicationContext, string productName, SemVersion targetVersion)
        {
            // With no recorded migration entry the product counts as never installed, so every
            // migration up to the target runs.
            var currentVersion = new SemVersion(0, 0, 0);

            // Check runs for this app and get latest
            var latestEntry = applicationContext.Services.MigrationEntryService
                                    .GetAll(productName)
                                    .OrderByDescending(x => x.Version)
                                    .FirstOrDefault();

            // Entries are ordered by version descending, so this is the highest recorded version,
            // not the most recent write.
            if (latestEntry != null)
            {
                currentVersion = latestEntry.Version;
            }

            applicationContext.ProfilingLogger.Logger.Debug<TranslatorEventHandler>(
                            "Current: {0}, Target: {1}",
                            () => currentVersion.ToString(),
                            () => targetVersion.ToString());

            // Are there any migrations to run
            if (targetVersion == currentVersion)
            {
                // Only an exact match skips the run; a recorded version above the target still
                // goes to the runner.
                return;
            }
            var migrationRunner = new MigrationRunner(
                                        applicationContext.Services.MigrationEntryService,
                                        applicationContext.ProfilingLogger.Logger,
                                        currentVersion,
                                        targetVersion,
                                        productName);
            applicationContext.ProfilingLogger.Logger.Info<TranslatorEventHandler>("Migration Setup");

            try
            {
                // The result is not used; success is inferred from no exception being thrown.
                var upgraded = migrationRunner.Execute(applicationContext.DatabaseContext.Database, true);

                // when we execute, the migration might create a new section
                // the section will / might miss the default user.
                AddSectionsToDefaultUser(applicationContext.Services, 
                                applicationContext.ProfilingLogger.Logger);

            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed so a bad migration cannot stop the site from
                // starting.
                applicationContext.ProfilingLogger.Logger.Error<TranslatorEventHandler>("Error running migration", ex);
            }
        }

        /// <summary>
        /// Gives the default user access to the translator section after migrations, since a newly
        /// created section may not be granted to them.
        /// </summary>
        private void AddSectionsToDefaultUser(ServiceContext services, ILogger logger)
        {
            new UserSectionHelper(services.UserService, logger)
                                        .AddSectionsToDefaultUser(Translator.alias);
        }

    }
}
